/*
 * Logs a VM event start when it is built and a stop on Dispose, for use in a using block. Failures
 * in either call are logged, not thrown. Dispose clears the logger, so a second Dispose does
 * nothing.
 */
using System;
using CommonTools;

namespace SyraVo
{
    class CAutoVmEventLogger : IDisposable
    {
        private CVmEventLogger _eventLogger;

        public CAutoVmEventLogger(CVmEventLogger eventLogger)
        {
            _eventLogger = eventLogger;

            try 
            {
                _eventLogger.LogStart();
            }
            catch (Exception ex)
            {
                CCatcher.Write(ex);
            }
        }

        public void Dispose()
        {
            if (null != _eventLogger)
            {
                try
                {
                    _eventLogger.LogStop();
                }
                catch (Exception ex)
                {
                    CCatcher.Write(ex);
                }
                _eventLogger = null;
            }
        }
    }
}
