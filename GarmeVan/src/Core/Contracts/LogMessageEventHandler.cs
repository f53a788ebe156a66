/*
 * Log entry callback carrying sequence number, local time, UTC offset, and type and level as
 * shorts.
 */
using System;

namespace GarmeVan.Core.Contracts
{
    public delegate void LogMessageEventHandler(int seqNo, DateTime localTime, short utcOffset, short type, short level, string facility, string text);
}
