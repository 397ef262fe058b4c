/*
 * Holds one process-wide FIFO of string messages. Create must run first, because the other methods
 * lock on the list and a null lock target throws.
 */
using System;
using System.Collections.Generic;

namespace QUARORO.Sci.Man
{
	internal static class SciMessageQueue
	{
		private static List<string> _responseQueue = null;

		public static void Create()
		{
			if (_responseQueue == null)
			{
				_responseQueue = new List<string>();
			}
		}
		
		public static void Purge()
		{
			lock (_responseQueue)
			{
				_responseQueue.Clear();
			}
		}

		public static void SendMessage(string message)
		{
			lock (_responseQueue)
			{
				_responseQueue.Add(message);
			}
		}

		public static string ReceiveMessage(int waitseconds)
		{
			int waitinterval = 50;
			int waittotal = waitseconds * 1000;
			int waitcount = 0;
			string message = string.Empty;
			try
			{
				// Polls every 50 ms. With waitseconds 2, the loop test passes at 0, 50, ..., 2000,
				// which is 41 checks in all.
				while (waitcount <= waittotal)
				{
					waitcount += waitinterval;
					lock (_responseQueue)
					{
						if (_responseQueue.Count > 0)
						{
							message = _responseQueue[0];
							_responseQueue.RemoveAt(0);
						}
					}
					// An empty queued message is consumed but ignored.
					if (message.Length > 0)
						break;
					System.Threading.Thread.Sleep(waitinterval);
				}
				if (message.Length == 0)
				{
					// A zero wait returns an empty string instead of a No Data text.
					if (waitseconds > 0)
						message = "No Data";
				}
			}
			catch
			{
				if (waitseconds > 0)
					message = "Exception No Data";
			}
			return message;
		}

	}
}
