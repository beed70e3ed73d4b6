/*
 * Shows a task that runs itself on the build host through TaskRunner, and checks the runner's
 * results. Outputs are copied back on success. A logged error makes the run fail with no outputs.
 * An exception thrown on the host is logged by its own message.
 */
using System.IO;
using Microsoft.Build.Framework;
using Xamarin.VisualStudio.Build;
using Xunit;

namespace BuildTooling.Tests
{
    /// <summary>The README's example of a task that runs itself on the build host.</summary>
    public class Greet : Microsoft.Build.Utilities.Task
    {
        public string SessionId { get; set; }
        public string Name { get; set; }
        [Output] public string Greeting { get; set; }

        public override bool Execute()
        {
            if (BuildEngine is IBuildEngine4 engine)          // in the local build, after SayHello
                return new TaskRunner(SessionId, engine).Run(this);
            // Logging an error is enough to fail the run: the test expects false and no Greeting
            // even though Execute returns true here.
            if (string.IsNullOrEmpty(Name))
                Log.LogError("No name given.");               // the host still returns true
            Greeting = "Hello " + Name;                        // on the host
            return true;
        }
    }

    public class FailingGreet : Greet
    {
        public override bool Execute()
            => BuildEngine is IBuildEngine4 engine ? new TaskRunner(SessionId, engine).Run(this) : throw new IOException("The greetings file is locked.");
    }

    public class TaskRunnerTests : TempFolderTest
    {
        [Fact]
        public void Run_executes_the_task_on_the_host_and_copies_its_outputs_back()
        {
            var engine = ConnectToHost();
            var greet = new Greet { BuildEngine = engine, SessionId = "s1", Name = "Ada" };

            Assert.True(greet.Execute());

            Assert.Equal("Hello Ada", greet.Greeting);
        }

        [Fact]
        public void Run_fails_on_a_critical_entry_and_then_copies_no_outputs()
        {
            var engine = ConnectToHost();
            var greet = new Greet { BuildEngine = engine, SessionId = "s1", Name = "" };

            Assert.False(greet.Execute());

            // The host's error reaches the local engine once, with its text unchanged.
            Assert.Equal("No name given.", Assert.Single(engine.Errors));
            Assert.Null(greet.Greeting);
        }

        [Fact]
        public void Run_logs_the_exception_that_failed_on_the_host_not_its_wrapper()
        {
            var engine = ConnectToHost();

            Assert.False(new FailingGreet { BuildEngine = engine, SessionId = "s1", Name = "Ada" }.Execute());

            // The logged text is the IOException's own message, with no wrapper text around it.
            Assert.Equal("The greetings file is locked.", Assert.Single(engine.Errors));
        }
    }
}
