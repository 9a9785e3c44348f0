/*
 * Checks that velveVex.LogManager hands out a DebugLogger until a platform manager is registered,
 * and that once log4net's InstanceLogManager is registered its loggers write through log4net to
 * the file named in the shipped LogConfig.xml. The config is copied into a fresh temp folder with
 * its path placeholder rewritten, so each run writes to a log file of its own.
 */
using System;
using System.IO;
using Xunit;

namespace Tintwise.Tests
{
    public class LoggingTests
    {
        [Fact]
        public void LoggerFromLogManagerWritesThroughLog4netToTheFile()
        {
            // Before registration (another test may have registered a manager already).
            velveVex.LogManager.SetPlatformSpecificLogManager(null);
            Assert.IsType<velveVex.DebugLogger>(velveVex.LogManager.GetLogger("before"));

            // App's part: the shipped config, its placeholder rewritten under the data path.
            string dir = Path.Combine(Path.GetTempPath(), "twlog" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string logFile = Path.Combine(dir, "Log.log");
            string config = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log", "Config", "LogConfig.xml"))
                .Replace("X\\Log\\Log.log", logFile);
            string configFile = Path.Combine(dir, "LogConfig.xml");
            File.WriteAllText(configFile, config);

            // Registering comes before GetLogger: a logger taken before this call stays a
            // DebugLogger.
            velveVex.LogManager.SetPlatformSpecificLogManager(new log4net.InstanceLogManager());
            try
            {
                log4net.Config.XmlConfigurator.Configure(new FileInfo(configFile));
                velveVex.ILog log = velveVex.LogManager.GetLogger(typeof(LoggingTests));
                Assert.IsNotType<velveVex.DebugLogger>(log);
                log.InfoFormat("dispensed {0} ml", 12);
                log.Error("board lost", new InvalidOperationException("timeout"));
                // Shutdown closes log4net's appenders so the file appender has flushed everything
                // before the file is read back.
                log4net.LogManager.Shutdown();

                string text = File.ReadAllText(logFile);
                Assert.Contains("INFO  Tintwise.Tests.LoggingTests - dispensed 12 ml", text);
                Assert.Contains("System.InvalidOperationException: timeout", text);
            }
            finally
            {
                // Runs even when an assertion fails, so later tests again start with no platform
                // manager and get DebugLogger.
                velveVex.LogManager.SetPlatformSpecificLogManager(null);
            }
        }
    }
}
