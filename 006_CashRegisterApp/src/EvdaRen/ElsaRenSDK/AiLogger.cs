// Stand-in for the EvdaRen ElsaRenSDK's logger (not in the tree, not served): writes to the
// program's log under the AI matching type.
using CashRegisterApp.Common.LogManager;

namespace EvdaRen.ElsaRenSDK
{
    public class AiLogger
    {
        public void Debug(string msg) { Log.Write(LogType.AiMatching, "DEBUG", msg); }
        public void Info(string msg) { Log.Write(LogType.AiMatching, "INFO", msg); }
        public void Error(string msg) { Log.Write(LogType.AiMatching, "ERROR", msg); }
        public void Fatal(string msg) { Log.Write(LogType.AiMatching, "FATAL", msg); }
    }
}
