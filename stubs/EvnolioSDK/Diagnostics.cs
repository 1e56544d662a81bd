// Stand-in of the Evnolio SDK's connection diagnostics (Evnolio.Diagnostics): checks the session against the local store.
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Evnolio.SDK;
using Evnolio.SDK.Assets.Management;
using Evnolio.SDK.Exceptions;
using Evnolio.SDK.Types;

namespace Evnolio.Diagnostics
{
    public class TestViewModel
    {
        internal TestViewModel(string name, Func<string> test)
        {
            Name = name;
            Test = test;
        }

        public string Name { get; private set; }
        /// <summary>Null until the test has run.</summary>
        public bool? Passed { get; internal set; }
        public string Message { get; internal set; }
        internal Func<string> Test { get; private set; }

        public override string ToString()
        {
            return string.Format("{0}: {1} {2}", Name, Passed == null ? "not run" : Passed.Value ? "passed" : "failed", Message);
        }
    }

    public class Diagnostics
    {
        private readonly EvnolioSDK sdk;

        public Diagnostics(EvnolioSDK sdk)
        {
            this.sdk = sdk;
            GetDiagnosticTests = new ObservableCollection<TestViewModel>
            {
                new TestViewModel("Service", () => Store.PathOf()),
                new TestViewModel("Sign-in", () => User().FullName),
                new TestViewModel("Projects", () =>
                {
                    User().UpdateProjects();
                    return string.Format("{0} projects, {1} keys", User().Projects.Count, User().Projects.Sum(p => p.DataTable.Cells.Count));
                })
            };
        }

        public ObservableCollection<TestViewModel> GetDiagnosticTests { get; private set; }

        /// <summary>Runs the tests in turn; false when cancelled before all have run.</summary>
        public bool RunDiagnostics(CancellationTokenSource cancellation)
        {
            foreach (var test in GetDiagnosticTests)
            {
                if (cancellation.IsCancellationRequested)
                    return false;
                try
                {
                    test.Message = test.Test();
                    test.Passed = true;
                }
                catch (Exception e)
                {
                    test.Message = e.Message;
                    test.Passed = false;
                }
            }
            return true;
        }

        private User User()
        {
            if (sdk.CurrentUser == null)
                throw new UnathorizedException("No user is signed in.");
            return sdk.CurrentUser;
        }

        /// <summary>Sends the report to the service: a file in the store's reports folder.</summary>
        public void SendEmail()
        {
            var report = new StringBuilder();
            foreach (var test in GetDiagnosticTests)
                report.AppendLine(test.ToString());
            var path = Store.PathOf("reports", string.Format("diagnostics-{0}.txt", Store.Now()));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, report.ToString());
        }
    }
}
