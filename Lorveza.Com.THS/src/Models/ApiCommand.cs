/*
 * Plain property bag with no logic; the first group of properties describes the command and the
 * second holds its outcome.
 */
using System;
using System.Net;

namespace Lorveza.Com.THS.Models
{
    /// <summary>
    /// Command sent to the REST backend ("ApiCommand"); the same object carries the reply.
    /// </summary>
    public class ApiCommand
    {
        #region Properties
        public int Id { get; set; }
        public int CommandId { get; set; }
        public string CommandName { get; set; }
        public string CommandParam { get; set; }
        public string CommandLang { get; set; }
        public int SourceId { get; set; }
        public int IntegerValue { get; set; }
        public string StringValue { get; set; }
        public int AppVersionNumber { get; set; }

        /// <summary>
        /// IsSuccess defaults to false, so an object whose reply fields were never filled reads as
        /// a failure.
        /// </summary>
        public bool IsSuccess { get; set; }
        public int ReturnInteger { get; set; }
        public string ReturnString { get; set; }
        public string StatusInfo { get; set; }

        /// <summary>
        /// System.Version and System.Net.HttpStatusCode carry transport details; HttpStatusCode
        /// defaults to 0, which names no status, until assigned.
        /// </summary>
        public Version ResponseVersion { get; set; }
        public HttpStatusCode StatusCode { get; set; }
        #endregion
    }
}
