/*
 * Carries a port's Closed or Opened status, fixed in the constructor, to a PortStatusEventHandler.
 */
using System;

namespace Custom.GarraTo
{
    internal class PortStatusEventArgs : EventArgs
	{
		public enum StatusType
		{
			Closed,
			Opened
		};

		private StatusType status;

		public PortStatusEventArgs ( StatusType newStatus )
		{
			this.status = newStatus;
		}

		public StatusType Status
		{
			get
			{
				return this.status;
			}
		}

    }
}
