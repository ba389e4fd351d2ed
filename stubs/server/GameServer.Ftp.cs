// Stand-in for the game server's FTP host (saves, logs and version uploads of src/HttpRequest.cs);
// not the real thing: Debian's python3-pyftpdlib on 127.0.0.1, serving GameServer.Files to the
// program's FTP account. Unlike the real host, whose folders exist already, it makes the missing
// folders of a file that is stored.
using System;
using System.Diagnostics;
using System.Text;

namespace StubServer
{
    public partial class GameServer
    {
        // The program's own FTP account as it reads it (HttpRequest's fields and Awake).
        static readonly string FtpUser = "<FTP_USER_NAME>";
        static readonly string FtpPassword = Encoding.UTF8.GetString(StringUtils.DecodeBytes("<ENCODED_FTP_PASSWORD>"));

        const string FtpScript = @"
import logging, os, sys, threading, time
from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import FTPHandler
from pyftpdlib.servers import FTPServer
logging.basicConfig(level=logging.WARNING)
user, password, root, parent = sys.argv[1], sys.argv[2], sys.argv[3], int(sys.argv[4])
class Handler(FTPHandler):
    def ftp_STOR(self, file, mode='w'):
        os.makedirs(os.path.dirname(file), exist_ok=True)
        return FTPHandler.ftp_STOR(self, file, mode)
authorizer = DummyAuthorizer()
authorizer.add_user(user, password, root, perm='elradfmwMT')
Handler.authorizer = authorizer
server = FTPServer(('127.0.0.1', 0), Handler)
print(server.address[1], flush=True)
def watch():
    while os.getppid() == parent:
        time.sleep(1)
    os._exit(0)
threading.Thread(target=watch, daemon=True).start()
server.serve_forever()
";

        Process ftp;

        /// <summary>ftp://127.0.0.1:port/ on GameServer.Files.</summary>
        public string FtpUrl { get; private set; }

        void StartFtp()
        {
            var info = new ProcessStartInfo("/usr/bin/python3")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            foreach (var arg in new[] { "-c", FtpScript, FtpUser, FtpPassword, Files, Environment.ProcessId.ToString() }) info.ArgumentList.Add(arg);
            ftp = Process.Start(info);
            ftp.ErrorDataReceived += (s, e) => { };
            ftp.BeginErrorReadLine();
            string port = ftp.StandardOutput.ReadLine();
            if (port == null) throw new InvalidOperationException("the FTP stand-in did not start (is python3-pyftpdlib installed?)");
            FtpUrl = string.Format("ftp://127.0.0.1:{0}/", port.Trim());
        }

        void StopFtp()
        {
            try
            {
                if (ftp != null && !ftp.HasExited) ftp.Kill(true);
            }
            catch (InvalidOperationException) { }
            ftp = null;
        }
    }
}
