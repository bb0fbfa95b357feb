using System;
using System.Net;
using System.Web.Services.Protocols;

using Renlerio.Common.Utility;
using Renlerio.Common.Xml;

namespace Renlerio.MSCrm.Core
{
    /// <summary>
    /// Convenience methods for tracking, diagnostics and logging.
    /// </summary>
    public static class CrmLog
    {
        /// <summary>
        /// Use when logging to a trace file is desired for debugging purposes.
        /// </summary>
        /// <param name="text">The text to log.</param>
        public static void DebugLogText(string text)
        {
            // Written only when the log verbosity allows debug output.
            Log.Write(text, LogVerbosity.Debug);
        }

        /// <summary>
        /// Use when logging to a trace file is desired.
        /// </summary>
        /// <param name="text">The text to log.</param>
        public static void LogText(string text)
        {
            Log.Write(text);
        }

        /// <summary>
        /// Writes an error to a log.
        /// </summary>
        /// <param name="message">The error message.</param>
        /// <param name="title">An optional title.</param>
        /// <param name="text">Additional text.</param>
        public static void LogException(string message, string title, string text)
        {
            // The title and text are joined with a CRLF, so the title becomes the first line; with
            // no title, only the text is written.
            Log.WriteError(message, (string.IsNullOrEmpty(title) ? text : title + "\r\n" + text));
        }

        /// <summary>
        /// Writes an exception to a log.
        /// </summary>
        /// <param name="er">Exception object containing the detail.</param>
        /// <param name="title">An optional title.</param>
        /// <param name="text">Additional text.</param>
        public static void LogException(Exception er, string title, string text = null)
        {
            Log.WriteException(er, (string.IsNullOrEmpty(title) ? text : title + "\r\n" + text));
        }

        /// <summary>
        /// Writes a WebException to a log.
        /// </summary>
        /// <param name="er">A WebException object.</param>
        public static void LogException(WebException er)
        {
            // The WebException status name, for example Timeout, serves as the log description.
            Log.WriteException(er, er.Status.ToString());
        }

        /// <summary>
        /// Writes a SOAP exception to a log.
        /// </summary>
        /// <param name="er">A SoapException object.</param>
        /// <param name="title">An optional title.</param>
        /// <param name="extraData">Extra descriptive data.</param>
        public static void LogException(SoapException er, string title, string extraData = null)
        {
            var detailXml = er.Detail?.OuterXml;
            var detail = "NONE";

            if (!string.IsNullOrEmpty(detailXml))
            {
                var nav = XmlCommon.GetNavigator(detailXml);
                // Each field falls back to a placeholder, so a partial fault detail still gives a
                // three-part line.
                detail = string.Format("({0} {1}) {2}",
                    XmlCommon.GetNodeValue(nav, "//detail/error/type", "Unknown"),
                    XmlCommon.GetNodeValue(nav, "//detail/error/code", "0x00000000"),
                    XmlCommon.GetNodeValue(nav, "//detail/error/description", "No description provided"));
            }

            // A null extraData is written as empty text, not as the word null.
            Log.WriteException(er, string.Format("{0}\r\nError:   {1}\r\nDetails: {2}\r\n{3}", title, er.Message, detail, extraData ?? string.Empty));
        }
    }
}
