// CGUnity.DebugLog: the maker's CGUnity logger, which no registry serves.
// Written here from its callers in BaseXml: one error line to standard error.
using System;

namespace CGUnity
{
    public static class DebugLog
    {
        ///
        /// エラーを出力する
        /// 
        public static void Error(Type type, string message)
        {
            // Only the type's short name is printed, without its namespace.
            Console.Error.WriteLine("[Error] " + type.Name + ": " + message);
        }

        ///
        /// 例外をエラーとして出力する
        /// 
        public static void Error(Type type, Exception e)
        {
            // The stack trace is dropped; only the exception's type name and message remain.
            Error(type, e.GetType().Name + ": " + e.Message);
        }
    }
}
