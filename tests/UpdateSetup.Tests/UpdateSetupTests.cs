/*
 * Exercises the built UpdateSetup.exe from outside: each test gets a fresh temporary copy of the
 * program's output folder, sets up files or running processes there, runs the program under mono,
 * and checks its exit code and side effects. Running processes are copies of /bin/sleep, named by
 * their file name and recorded in m_started so that Dispose can stop them before it deletes the
 * folder. A shell-script installer writes the arguments it receives to arguments.txt, so tests can
 * compare them line by line.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace UpdateSetup.Tests
{
    // Runs the built UpdateSetup.exe under mono from a temporary copy of its output folder.
    public class UpdateSetupTests : IDisposable
    {
        readonly string m_folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        readonly List<Process> m_started = new List<Process>();

        public UpdateSetupTests()
        {
            // The parent of the test output folder is named after the build configuration, and the
            // program's output path under src/bin reuses that name.
            string configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
            string program = Path.Combine(AppContext.BaseDirectory, "../../../../../src/bin", configuration, "net48");
            Directory.CreateDirectory(m_folder);
            foreach (string file in Directory.GetFiles(program))
            {
                File.Copy(file, Path.Combine(m_folder, Path.GetFileName(file)));
            }
        }

        public void Dispose()
        {
            // Kills any copy still running, including one the program did not close, so none
            // outlives the test by its 60-second sleep.
            foreach (Process process in m_started)
            {
                if (!process.HasExited)
                {
                    process.Kill();
                }
                process.Dispose();
            }
            Directory.Delete(m_folder, true);
        }

        // Starts a copy of /bin/sleep under the given path, so that its process bears that name.
        Process StartSleepCopy(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.Copy("/bin/sleep", path);
            // A 60-second sleep keeps the copy alive long enough for the program to find it by
            // name.
            Process process = Process.Start(path, "60");
            m_started.Add(process);
            return process;
        }

        int RunUpdateSetup(params string[] args)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono");
            info.ArgumentList.Add(Path.Combine(m_folder, "UpdateSetup.exe"));
            foreach (string arg in args)
            {
                info.ArgumentList.Add(arg);
            }
            using (Process process = Process.Start(info))
            {
                // Fails the test instead of hanging if the program runs longer than 60 seconds,
                // and reads ExitCode only after the process has exited.
                Assert.True(process.WaitForExit(60000));
                return process.ExitCode;
            }
        }

        // Writes UpdateSetup.ini and an installer that pauses, then writes each argument on a line.
        string WriteInstaller(string ini)
        {
            string output = Path.Combine(m_folder, "arguments.txt");
            string installer = Path.Combine(m_folder, "Setup.sh");
            File.WriteAllText(Path.Combine(m_folder, "UpdateSetup.ini"), ini);
            // The script sleeps one second before writing, so the output file exists on return
            // only if the program waited; printf with "$@" puts each argument on its own line, so
            // "My Files" stays one line.
            File.WriteAllText(installer, "#!/bin/sh\nsleep 1\nprintf '%s\\n' \"$@\" > '" + output + "'\n");
            File.SetUnixFileMode(installer, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            return output;
        }

        [Fact]
        public void ClosesTheRunningOnlineUpdater()
        {
            Process updater = StartSleepCopy(Path.Combine(m_folder, "PeachUpd"));

            Assert.Equal(0, RunUpdateSetup());
            Assert.True(updater.HasExited);
        }

        [Fact]
        public void LaunchesTheInstallerWithItsArgumentsAndWaits()
        {
            string output = WriteInstaller("[AppLauncher]\nAppToLaunch=Setup.sh\n");

            Assert.Equal(0, RunUpdateSetup("/quiet", "My Files", ""));
            // An empty argument would show up as an empty third line, so its absence shows the
            // program drops empty arguments.
            Assert.Equal(new[] { "/quiet", "My Files" }, File.ReadAllLines(output));
        }

        [Fact]
        public void PassesTheRunningCopyAsExePath()
        {
            string output = WriteInstaller("[AppLauncher]\nAppToLaunch=Setup.sh\n");
            string runningCopy = Path.Combine(m_folder, "other", "Setup");
            StartSleepCopy(runningCopy);

            Assert.Equal(0, RunUpdateSetup("/quiet"));
            // A process named Setup running from another folder shows up as a leading EXEPATH=
            // argument that carries the full path of that copy.
            Assert.Equal(new[] { "EXEPATH=" + runningCopy, "/quiet" }, File.ReadAllLines(output));
        }

        [Fact]
        public void StartsNothingWithoutAppToLaunch()
        {
            string output = WriteInstaller("[AppLauncher]\nOther=Setup.sh\n");

            Assert.Equal(0, RunUpdateSetup());
            // Without an AppToLaunch key no installer runs, and the program still exits with 0.
            Assert.False(File.Exists(output));
        }
    }
}
