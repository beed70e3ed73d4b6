// Stand-in for the build host's messaging library: tracing, written from how the build tasks call it.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;

namespace Xamarin
{
    public interface ITracer
    {
        void Trace(TraceEventType type, object message);
        void Trace(TraceEventType type, string format, params object[] args);
        void Trace(TraceEventType type, Exception exception, object message);
        void Trace(TraceEventType type, Exception exception, string format, params object[] args);
    }

    public interface ITracerManager
    {
        ITracer Get(string name);
        void SetTracingLevel(string sourceName, SourceLevels level);
        void AddListener(string sourceName, TraceListener listener);
        void RemoveListener(string sourceName, TraceListener listener);
        void RemoveListener(string sourceName, string listenerName);
    }

    public static class Tracer
    {
        static ITracerManager manager = new TraceSourceManager();

        /// <summary>The manager now in use; ReplaceManager swaps it.</summary>
        public static ITracerManager Configuration => manager;

        /// <summary>The tracer asks the current manager at each call, so a later ReplaceManager reaches it.</summary>
        public static ITracer Get<T>() => new ForwardingTracer(typeof(T).FullName);

        public static void ReplaceManager(ITracerManager tracerManager) => manager = tracerManager;

        class ForwardingTracer : ITracer
        {
            readonly string name;

            public ForwardingTracer(string name) => this.name = name;

            public void Trace(TraceEventType type, object message) => manager.Get(name).Trace(type, message);
            public void Trace(TraceEventType type, string format, params object[] args) => manager.Get(name).Trace(type, format, args);
            public void Trace(TraceEventType type, Exception exception, object message) => manager.Get(name).Trace(type, exception, message);
            public void Trace(TraceEventType type, Exception exception, string format, params object[] args) => manager.Get(name).Trace(type, exception, format, args);
        }

        /// <summary>Default manager: one TraceSource per name; "*" sets the level of every source.</summary>
        class TraceSourceManager : ITracerManager
        {
            readonly ConcurrentDictionary<string, TraceSource> sources = new ConcurrentDictionary<string, TraceSource>();
            SourceLevels defaultLevel = SourceLevels.Warning;

            TraceSource Source(string name) => sources.GetOrAdd(name, n => new TraceSource(n, defaultLevel));

            public ITracer Get(string name) => new SourceTracer(Source(name));

            public void SetTracingLevel(string sourceName, SourceLevels level)
            {
                if (sourceName != "*")
                {
                    Source(sourceName).Switch.Level = level;
                    return;
                }
                defaultLevel = level;
                foreach (var source in sources.Values)
                    source.Switch.Level = level;
            }

            public void AddListener(string sourceName, TraceListener listener) => Source(sourceName).Listeners.Add(listener);
            public void RemoveListener(string sourceName, TraceListener listener) => Source(sourceName).Listeners.Remove(listener);
            public void RemoveListener(string sourceName, string listenerName) => Source(sourceName).Listeners.Remove(listenerName);
        }

        class SourceTracer : ITracer
        {
            readonly TraceSource source;

            public SourceTracer(TraceSource source) => this.source = source;

            public void Trace(TraceEventType type, object message) => source.TraceData(type, 0, message);
            public void Trace(TraceEventType type, string format, params object[] args) => source.TraceEvent(type, 0, format, args);
            public void Trace(TraceEventType type, Exception exception, object message) => source.TraceData(type, 0, message, exception);
            public void Trace(TraceEventType type, Exception exception, string format, params object[] args) => source.TraceData(type, 0, string.Format(format, args), exception);
        }
    }

    public static class TracerExtensions
    {
        public static void Verbose(this ITracer tracer, string format, params object[] args) => tracer.Trace(TraceEventType.Verbose, format, args);
        public static void Info(this ITracer tracer, string format, params object[] args) => tracer.Trace(TraceEventType.Information, format, args);
        public static void Warn(this ITracer tracer, string format, params object[] args) => tracer.Trace(TraceEventType.Warning, format, args);
        public static void Error(this ITracer tracer, Exception exception, string format, params object[] args) => tracer.Trace(TraceEventType.Error, exception, format, args);
    }
}
