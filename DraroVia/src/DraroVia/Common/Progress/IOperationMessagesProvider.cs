/*
 * Supplies the texts used when an operation fails or completes.
 */
using System;

namespace DraroVia.Common.Progress
{
	public interface IOperationMessagesProvider
	{
		string GetFailedMessage();
		string GetCompleteMessage();
	}
}
