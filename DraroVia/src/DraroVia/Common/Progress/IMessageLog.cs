/*
 * Message log with info, warning and failure shortcuts. ReportMessage logs an item and returns it,
 * and FindMessage looks an item up by text and optional sender id.
 */
using DraroVia.Common.DTO;
using System;

namespace DraroVia.Common.Progress
{
	public interface IMessageLog
	{
		void Info(string message, string senderId = null);
		void Warning(string message, string senderId = null);
		void Failed(string message, Exception ex = null, string senderId = null);

        MessageLogItem ReportMessage(string message, EMessageLogType messageType, string senderId);
        MessageLogItem FindMessage(string message, string senderId = null);
	}
}
