/*
 * Switches a charging relay on and off, either by writing four-byte commands to a serial port or,
 * in module mode, through SerialPortModuleController. A background thread puts raw replies on a
 * concurrent queue, and Update drains it on the main thread, recording the last reply and whether
 * the relay reported open or closed. Commands go onto a pending list that one coroutine sends,
 * treating a reply equal to the sent bytes as confirmation and reopening the port after repeated
 * silence. Start power-cycles the relay: off after one second, then on five seconds later.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using common;
using module.serialport;
using UnityEngine;

public class ChargeSerialPort : MonoBehaviour
{

	private void Awake()
	{
		// Awake stores the static Instance, so a later instance replaces an earlier one.
		ChargeSerialPort.Instance = this;
	}

	private void Start()
	{
		// The restart coroutine starts before the mode check, so the power cycle also runs in
		// module mode, where SwitchOn and SwitchOff go to the module controller.
		base.StartCoroutine(this.RestartCharge());
		if (CommonModel.Instance.IsChargeViaModule)
		{
			this.moduleMode = true;
			return;
		}
		this.OpenPort();
	}

	private IEnumerator RestartCharge()
	{
		yield return new WaitForSeconds(1f);
		this.SwitchOff();
		yield return new WaitForSeconds(5f);
		this.SwitchOn();
		yield break;
	}

	private void OpenPort()
	{
		PortConfig config = CommonModel.Instance.ReadPortConfig();
		int chargePort = config.ChargePort;
		// A negative configured port sends switching through the module controller instead. Any
		// port below 1 opens nothing, and on a first call connection stays null, so SwitchOn and
		// SwitchOff send nothing.
		if (CommonModel.Instance.IsChargeNegativeViaModule)
		{
			this.portViaModule = (chargePort < 0);
		}
		if (chargePort < 1)
		{
			return;
		}
		string portName = aa.a.gl() + chargePort.ToString();
		if (this.loggingEnabled)
		{
			Log.Ins.Info(aa.a.gm() + config.ChargePort.ToString());
		}
		this.connection = new SerialConnectionChargeSTC_ISP(portName, 9600, cnComm.Parity.None, 8, cnComm.StopBits.One, 4);
		// Connect failures are swallowed; the read thread still starts and sleeps 20 ms at a time
		// until the connection reports connected.
		if (!this.connection.isConnected)
		{
			try
			{
				this.connection.connect();
			}
			catch
			{
			}
		}
		if (this.readThread == null)
		{
			this.readThread = new Thread(new ThreadStart(this.ReadLoop));
			this.readThread.IsBackground = true;
		}
		if (!this.readThread.IsAlive)
		{
			this.reading = true;
			this.readThread.Start();
		}
	}

	private void ReadLoop()
	{
		while (this.reading)
		{
			if (this.connection.isConnected)
			{
				byte[] item;
				if (this.connection.read(out item))
				{
					this.receivedQueue.Enqueue(item);
				}
				else
				{
					Thread.Sleep(20);
				}
			}
			else
			{
				Thread.Sleep(20);
			}
		}
	}

	private void ClosePort()
	{
		// Resetting switchState lets the next SwitchOn or SwitchOff send even if it matches the
		// last reported state. Reading stops and the thread is joined before shutdown.
		this.switchState = ChargeSwitchState.none;
		this.reading = false;
		if (this.readThread != null)
		{
			try
			{
				this.readThread.Join();
			}
			catch
			{
			}
			this.readThread = null;
		}
		if (this.connection != null && this.connection.isConnected)
		{
			try
			{
				this.connection.shutdown();
			}
			catch
			{
			}
		}
	}

	private void Update()
	{
		byte[] item;
		// Each reply is formatted the same way as the strings in QueueCommand, so
		// SendQueuedCommands can compare lastResponse with the sent command directly.
		while (this.receivedQueue.TryDequeue(out item))
		{
			string text = StringUtils.ToHexString(item, aa.a.m());
			if (!(text == aa.a.gn()))
			{
				if (text == aa.a.go())
				{
					Log.Ins.Info(aa.a.gq());
					this.switchState = ChargeSwitchState.closed;
				}
				else
				{
					Log.Ins.Info(aa.a.gr() + text);
				}
			}
			else
			{
				Log.Ins.Info(aa.a.gp());
				this.switchState = ChargeSwitchState.open;
			}
			this.lastResponse = text;
		}
	}

	public void SwitchOn()
	{
		if (this.portViaModule || this.moduleMode)
		{
			SerialPortModuleController.DEKA_Controller.OpenCoinOrBillDevice();
			return;
		}
		// Skipped when the relay is already in the open state; the command bytes match
		// OpenResponse.
		if (this.switchState == ChargeSwitchState.open)
		{
			return;
		}
		if (this.connection != null)
		{
			if (this.loggingEnabled)
			{
				Log.Ins.Info(aa.a.gs());
			}
			byte[] command = new byte[]
			{
				160,
				1,
				1,
				162
			};
			this.QueueCommand(command);
		}
	}

	public void SwitchOff()
	{
		if (this.portViaModule || this.moduleMode)
		{
			SerialPortModuleController.DEKA_Controller.CloseCoinOrBillDevice();
			return;
		}
		if (this.switchState == ChargeSwitchState.closed)
		{
			return;
		}
		if (this.connection != null)
		{
			if (this.loggingEnabled)
			{
				Log.Ins.Info(aa.a.gt());
			}
			byte[] command = new byte[]
			{
				160,
				1,
				0,
				161
			};
			this.QueueCommand(command);
		}
	}

	private void QueueCommand(byte[] command)
	{
		string item = StringUtils.ToHexString(command, aa.a.m());
		// A repeated command moves to the end of the list instead of being queued twice. For
		// example, pending [on] plus off gives [on, off], and then on again gives [off, on].
		if (this.pendingCommands.Contains(item))
		{
			this.pendingCommands.Remove(item);
		}
		this.pendingCommands.Add(item);
		if (!this.sending)
		{
			base.StartCoroutine(this.SendQueuedCommands());
		}
	}

	private IEnumerator SendQueuedCommands()
	{
		this.sending = true;
		int count = 0;
		yield return new WaitForSeconds(1f);
		// Each command is written and given one second for Update to record a reply. A reply equal
		// to the sent hex removes it, otherwise it is resent. After five unanswered writes the
		// port is closed and reopened, with a two-second pause before the same command is tried
		// again.
		while (this.pendingCommands.Count > 0)
		{
			string text = this.pendingCommands[0];
			byte[] bytes = StringUtils.HexStringToBytes(text);
			this.lastResponse = null;
			count++;
			if (this.connection != null)
			{
				this.connection.write(bytes);
				yield return new WaitForSeconds(1f);
				if (this.lastResponse == text)
				{
					count = 0;
					this.failedRounds = 0;
					this.loggingEnabled = true;
					this.pendingCommands.RemoveAt(0);
					continue;
				}
				else if (count < 5)
				{
					continue;
				}
				else
				{
					count = 0;
					this.failedRounds++;
					// After ten failed rounds logging turns off, and it stays off until some
					// command is confirmed.
					if (this.loggingEnabled && this.failedRounds >= 10)
					{
						this.loggingEnabled = false;
						Log.Ins.Info(aa.a.gj());
					}
					if (this.loggingEnabled)
					{
						Log.Ins.Info(aa.a.gk());
					}
					try
					{
						this.ClosePort();
						this.OpenPort();
					}
					catch
					{
					}
					yield return new WaitForSeconds(2f);
				}
			}
			else
			{
				// With no connection the loop ends and the commands stay pending until the next
				// QueueCommand starts a new coroutine.
				break;
			}
		}
		this.sending = false;
		yield break;
	}

	private void OnApplicationQuit()
	{
		// The queued off command would go out only after the port is closed below, so unless the
		// relay already reported off it is written here at once.
		this.SwitchOff();
		if (this.connection != null && this.switchState != ChargeSwitchState.closed)
		{
			this.connection.write(StringUtils.HexStringToBytes(CloseResponse));
		}
		this.ClosePort();
		if (this.loggingEnabled)
		{
			Log.Ins.Info(aa.a.gu());
		}
	}

	public static ChargeSerialPort Instance;

	/// <summary>
	/// Carries raw replies from the read thread to Update on the main thread.
	/// </summary>
	private ConcurrentQueue<byte[]> receivedQueue = new ConcurrentQueue<byte[]>();

	private Thread readThread;

	private common.ISerialConnection connection;

	private int failedRounds;

	private bool loggingEnabled = true;

	private bool portViaModule;

	private bool moduleMode;

	private bool reading;

	/// <summary>
	/// Last reply as hex, cleared before each send and compared with the sent command.
	/// </summary>
	private string lastResponse;

	private const string OpenResponse = "A00101A2";

	private const string CloseResponse = "A00100A1";

	/// <summary>
	/// Stays none until a reply matches, and ClosePort resets it to none.
	/// </summary>
	private ChargeSwitchState switchState;

	/// <summary>
	/// Hex strings of commands still awaiting confirmation, oldest first.
	/// </summary>
	private List<string> pendingCommands = new List<string>();

	/// <summary>
	/// True while SendQueuedCommands runs, so QueueCommand starts at most one at a time.
	/// </summary>
	private bool sending;
}
