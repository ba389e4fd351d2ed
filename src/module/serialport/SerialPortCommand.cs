namespace module.serialport
{
    /// <summary>
    /// A key command from the serial module, handed to the once-click and interval key-down
    /// handlers (the key up and down handlers get only the keycode). Nothing builds or reads one
    /// yet, so it carries no fields.
    /// </summary>
    public class SerialPortCommand
    {
    }
}
