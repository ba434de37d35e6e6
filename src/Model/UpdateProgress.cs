/*
 * Holds one Update.exe output line and, when that line is an integer, the number as progress.
 */
using System;
using System.Text.Json.Serialization;

namespace SquirrelReleaseHelperStandard.Model
{
    [Serializable]
    public class UpdateProgress
    {
        /// <summary>
        /// Nullable Percentage value
        /// </summary>
        public int? Progress { get; set; }
        public string Message { get; set; }
    }
}
