/*
 * Single-letter string codes for log severity, from A for Assert to F for Fatal.
 */
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Lorveza.Com.THS.Utilities
{
    public struct LogSeverity
    {
        public const string Assert = "A";
        public const string Debug = "D";
        public const string Info = "I";
        public const string Warning = "W";
        public const string Error = "E";
        public const string Fatal = "F";

    }
}
