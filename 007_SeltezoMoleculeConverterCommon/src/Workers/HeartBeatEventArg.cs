/*
 * Heartbeat event data, stamped with local time when it is constructed.
 */
using System;

namespace Seltezo.MoleculeConverter.Common.Workers
{
	public class HeartBeatEventArg : EventArgs
	{
		public HeartBeatEventArg()
		{
			Timestamp = DateTime.Now;
		}

		public DateTime Timestamp { get; }
	}
}
