/*
 * Routes tracer output from Xamarin components into the MSBuild task log. BuildTracerManager is a
 * lazily created singleton that hands one shared BuildTracer to every name starting with Xamarin
 * and a silent tracer to all others, so SetLogger redirects all of those tracers at once. Error
 * and critical events are logged as warnings, never as build errors.
 */
using System;
using System.Diagnostics;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;

namespace Xamarin.VisualStudio.Build
{
    class BuildTracer : ITracer
    {
        public TaskLoggingHelper Logger { get; set; }

        /// <summary>
        /// The object is converted to a string and used as the format, with no arguments.
        /// </summary>
        public void Trace(System.Diagnostics.TraceEventType type, object message)
        {
            Trace(type, message.ToString());
        }

        public void Trace(System.Diagnostics.TraceEventType type, string format, params object[] args)
        {
            // Nothing is logged before a logger is set, and messages whose format starts with '!'
            // are suppressed.
            if (Logger == null ||
                string.IsNullOrEmpty(format) ||
                format.StartsWith("!"))
                return;

            // Types not listed here, such as Start or Stop, are dropped. Verbose goes out at Low
            // importance and Information at Normal.
            switch (type)
            {
                case System.Diagnostics.TraceEventType.Critical:
                case System.Diagnostics.TraceEventType.Error:
                case System.Diagnostics.TraceEventType.Warning:
                    Logger.LogWarning(format, args);
                    break;
                case System.Diagnostics.TraceEventType.Information:
                    Logger.LogMessage(MessageImportance.Normal, format, args);
                    break;
                case System.Diagnostics.TraceEventType.Verbose:
                    Logger.LogMessage(MessageImportance.Low, format, args);
                    break;
            }
        }

        public void Trace(System.Diagnostics.TraceEventType type, Exception exception, object message)
        {
            Trace(type, exception, message.ToString());
        }

        /// <summary>
        /// The event type is ignored here: every exception trace becomes a warning, plus a second
        /// warning carrying the exception with its stack trace.
        /// </summary>
        public void Trace(System.Diagnostics.TraceEventType type, Exception exception, string format, params object[] args)
        {
            if (Logger == null ||
                string.IsNullOrEmpty(format) ||
                format.StartsWith("!"))
                return;

            Logger.LogWarning(format, args);
            Logger.LogWarningFromException(exception, true);
        }
    }

    public class BuildTracerManager : ITracerManager
    {
        class NullTracer : ITracer
        {
            public void Trace(System.Diagnostics.TraceEventType type, object message)
            {
            }

            public void Trace(System.Diagnostics.TraceEventType type, string format, params object[] args)
            {
            }

            public void Trace(System.Diagnostics.TraceEventType type, Exception exception, object message)
            {
            }

            public void Trace(System.Diagnostics.TraceEventType type, Exception exception, string format, params object[] args)
            {
            }
        }

        BuildTracer defaultTracer;
        static BuildTracerManager instance;
        NullTracer nullTracer = new NullTracer();

        BuildTracerManager()
        {
            defaultTracer = new BuildTracer();
        }

        public void SetLogger(TaskLoggingHelper logger)
        {
            defaultTracer.Logger = logger;
        }

        public static BuildTracerManager Instance => instance ?? (instance = new BuildTracerManager());

        /// <summary>
        /// Names without the Xamarin prefix get a tracer that discards everything.
        /// </summary>
        public ITracer Get(string name)
        {
            if (name.StartsWith("Xamarin"))
                return defaultTracer;

            return nullTracer;
        }

        /// <summary>
        /// Levels and listeners are not supported; this and the listener methods below have no
        /// effect.
        /// </summary>
        public void SetTracingLevel(string sourceName, System.Diagnostics.SourceLevels level)
        {
        }

        public void AddListener(string sourceName, System.Diagnostics.TraceListener listener)
        {
        }

        public void RemoveListener(string sourceName, System.Diagnostics.TraceListener listener)
        {
        }

        public void RemoveListener(string sourceName, string listenerName)
        {
        }
    }
}
