/*
 * Captures what CrmLog writes to the System.Diagnostics trace listeners, then checks the layout of
 * plain text, titled exceptions and SOAP fault details.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Web.Services.Protocols;
using System.Xml;
using Xunit;

namespace Renlerio.MSCrm.Core.Tests
{
	public class CrmLogTests
	{
		/// <summary>
		/// Adds a listener that writes into a StringBuilder and runs the action. It flushes before
		/// the finally block removes the listener, so the listener never outlives the call. Trace
		/// listeners are process-wide, so other trace output written meanwhile can show up in the
		/// text too.
		/// </summary>
		private static string capture(Action write)
		{
			var text = new StringBuilder();
			var listener = new TextWriterTraceListener(new System.IO.StringWriter(text));
			Trace.Listeners.Add(listener);
			try
			{
				write();
				listener.Flush();
			}
			finally
			{
				Trace.Listeners.Remove(listener);
			}
			return text.ToString();
		}

		[Fact]
		public void SoapFaultDetailIsWrittenWithItsParts()
		{
			var document = new XmlDocument();
			document.LoadXml("<detail><error><type>Platform</type><code>0x80040217</code></error></detail>");
			// The detail element holds a type and a code, which are expected back in parentheses
			// ahead of the default description text.
			var fault = new SoapException("Record not found", SoapException.ClientFaultCode, "actor", document.DocumentElement);

			var text = capture(() => CrmLog.LogException(fault, "Saving quote", null));

			Assert.Contains("Saving quote\r\nError:   Record not found\r\nDetails: (Platform 0x80040217) No description provided", text);
			// A fault built without a detail element is expected to be written as NONE.
			Assert.Contains("Details: NONE", capture(() => CrmLog.LogException(new SoapException("Server busy", SoapException.ServerFaultCode), "Saving quote")));
		}

		[Fact]
		public void TextAndExceptionsAreWrittenWithTheirTitles()
		{
			var text = capture(() =>
			{
				CrmLog.LogText("plain entry");
				CrmLog.DebugLogText("debug entry");
				CrmLog.LogException("message", "title", "details");
				CrmLog.LogException(new InvalidOperationException("broken"), null, "context");
			});

			Assert.Contains("plain entry", text);
			// The debug entry is expected to be left out of the trace output.
			Assert.DoesNotContain("debug entry", text);
			Assert.Contains("message\r\ntitle\r\ndetails", text);
			Assert.Contains("context", text);
			Assert.Contains("broken", text);
		}
	}
}
