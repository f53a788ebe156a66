/*
 * Connects script code and the core logger in both directions. Logging calls map to a level and go
 * to the core logger. Each message the core logger raises is forwarded to every callback ID
 * registered through onMessage, carrying its sequence number, local time, UTC offset, type, level,
 * facility and text. Dispose detaches the handler and drops the callbacks.
 */
using GarmeVan.Objects.Contracts;
using GarmeVan.Core.Contracts;
using System;
using System.Collections.Generic;

namespace GarmeVan.Objects
{
    public class Logger : GarmeVan.Objects.Contracts.ILog, IDisposable
    {
        private GarmeVan.Core.Contracts.ILog logger;
        private IObjectModel objectModel;
        private IEventHub eventHub;
        private List<int> messageReceived = new List<int>();

        public Logger(IObjectModel objectModel, GarmeVan.Core.Contracts.ILog logger, IEventHub eventHub)
        {
            this.eventHub = eventHub;
            this.objectModel = objectModel;
            this.logger = logger;
            this.logger.Message += this.Logger_Message;
        }

        private void Logger_Message(int al_SequenceNo, DateTime ad_LocalTime, short aw_UtcOffset, short aw_Type, short aw_Level, string abs_Facility, string abs_Text)
        {
            // The argument array keeps the event's parameter order, so callbacks receive those
            // seven values by position.
            this.objectModel.InvokeCallback(this.messageReceived, true, new object[] { al_SequenceNo, ad_LocalTime, aw_UtcOffset, aw_Type, aw_Level, abs_Facility, abs_Text });
        }

        public void onMessage(int callbackID)
        {
            this.messageReceived.Add(callbackID);
        }

        public void debug(string facility, int type, string msg)
        {
            // The type integer is cast to LogType without validation, so an undefined value passes
            // through as an unnamed enum value.
            this.logger.Log((LogType)type, LogLevel.debug, facility, msg);
        }

        public void error(string facility, int type, string msg)
        {
            this.logger.Log((LogType)type, LogLevel.error, facility, msg);
        }

        public void info(string facility, int type, string msg)
        {
            this.logger.Log((LogType)type, LogLevel.info, facility, msg);
        }

        public void verbose(string facility, int type, string msg)
        {
            this.logger.Log((LogType)type, LogLevel.verbose, facility, msg);
        }

        public void warn(string facility, int type, string msg)
        {
            this.logger.Log((LogType)type, LogLevel.warning, facility, msg);
        }

        /// <summary>
        /// Logged at error level, the same as error.
        /// </summary>
        public void shouldNotHappen(string facility, int type, string msg)
        {
            this.logger.Log((LogType)type, LogLevel.error, facility, msg);
        }

        /// <summary>
        /// The level is cast the same way, so callers must pass LogLevel's numeric values.
        /// </summary>
        public void log(int level, string facility, int type, string msg)
        {
            this.logger.Log((LogType)type, (LogLevel)level, facility, msg);
        }


        public void Dispose()
        {
            this.logger.Message -= new LogMessageEventHandler(this.Logger_Message);
            this.messageReceived.Clear();
        }
    }
}
