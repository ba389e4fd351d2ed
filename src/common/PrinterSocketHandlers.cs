/*
 * Callbacks for printer socket events: a received command and connecting.
 */
using System;
using common;
using System.Net.Sockets;
using UnityEngine;

namespace common
{
    public delegate void OnPrinterReceive(PrinterSocketConnection sender, Int32 cmd);
    public delegate void OnPrinterConnecting();
}
