namespace component
{
    /// <summary>
    /// One entry of a menu: its label, the data it stands for and whether it can be chosen.
    /// </summary>
    public class MenuOption
    {
        public string label;
        public object data;
        public bool enabled;

        public MenuOption(string label, object data, bool enabled)
        {
            this.label = label;
            this.data = data;
            this.enabled = enabled;
        }
    }
}
