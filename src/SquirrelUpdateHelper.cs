/*
 * Runs Update.exe, which sits one folder above the working directory, to check for and apply
 * releases from one address. Every public method first checks that Update.exe, the packages folder
 * and its RELEASES file exist. CheckForUpdate runs the tool with the check argument and takes the
 * first stdout line that parses as CheckUpdateReturnParameter. Update and UpdateWithProgress call
 * CheckForUpdate first and start the update argument only when a newer version is reported. Update
 * blocks until the tool exits, while UpdateWithProgress runs on a task and reports output lines
 * and the end through callbacks.
 */
using EasDataTransfer.DTO.Common;
using SquirrelReleaseHelperStandard.Model;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using SquirrelReleaseHelperStandard.Helper;

namespace SquirrelReleaseHelperStandard
{
    public class SquirrelUpdateHelper
    {
        public string ReleasesAdress { get; }
        /// <summary>
        /// Both argument strings are rebuilt from ReleasesAdress on each read, and the address is
        /// appended exactly as given, with no quoting.
        /// </summary>
        private string _checkForUpdateArg
        {
            get
            {
                return "--checkForUpdate=" + ReleasesAdress;
            }
        }
        private string _updateArg
        {
            get
            {
                return "--update=" + ReleasesAdress;
            }
        }
        /// <summary>
        /// These paths are relative, so the file and folder checks resolve them against the
        /// process's current directory.
        /// </summary>
        public string PathToUpdateExe { get; } = "..\\Update.exe";
        public string PathToPackages { get; } = "..\\packages";
        public string PathToReleasesFile { get; } = "..\\packages\\RELEASES";

        public SquirrelUpdateHelper(string releasesAdress)
        {
            ReleasesAdress = releasesAdress;
        }

        /// <summary>
        /// Gives back information if new update is available
        /// </summary>
        public OperationResult CheckForUpdate(out CheckUpdateReturnParameter returnParameter)
        {
            // This stays null on every failure path, so callers must check the returned result
            // before reading it.
            returnParameter = null;

            //Prechecks
            if (File.Exists(PathToUpdateExe) == false)
                return new OperationResult(false, $"Update.exe not found ({PathToUpdateExe})");
            if (Directory.Exists(PathToPackages) == false)
                return new OperationResult(false, $"Packages folder not found ({PathToPackages})");
            if (File.Exists(PathToReleasesFile) == false)
                return new OperationResult(false, $"Releases file not found ({PathToReleasesFile})");


            //Run Update.exe 
            var update = new Process();
            update.StartInfo.FileName = PathToUpdateExe;
            update.StartInfo.Arguments = _checkForUpdateArg;
            //Need this for readlines
            update.StartInfo.UseShellExecute = false;
            update.StartInfo.RedirectStandardOutput = true;
            using (Process exeProcess = update)
            {
                exeProcess.Start();
                var stream = exeProcess.StandardOutput;
                //Get Output
                while (!stream.EndOfStream)
                {
                    CheckUpdateReturnParameter parameter;
                    var jSon = stream.ReadLine();
                    // Lines that are not JSON objects or arrays, or that fail to parse, are
                    // skipped. The first line that does parse ends the method at once, without
                    // waiting for the process to exit.
                    if (jSon.TryDeserializeJson(out parameter))
                    {
                        returnParameter = parameter;
                        return new OperationResult();
                    }
                }
                // This is reached only when stdout ends without any parsable line.
                exeProcess.WaitForExit();
                return new OperationResult(false, $"No result from update.exe");
            }
        }
        /// <summary>
        /// Update without progress
        /// </summary>
        public OperationResult Update()
        {
            //Prechecks
            if (File.Exists(PathToUpdateExe) == false)
                return new OperationResult(false, $"Update.exe not found ({PathToUpdateExe})");
            if (Directory.Exists(PathToPackages) == false)
                return new OperationResult(false, $"Packages folder not found ({PathToPackages})");
            if (File.Exists(PathToReleasesFile) == false)
                return new OperationResult(false, $"Releases file not found ({PathToReleasesFile})");

            //Check if new version is available
            CheckUpdateReturnParameter checkResult;
            // This starts a separate checking process, and its prechecks repeat the ones above.
            var checkOperation = CheckForUpdate(out checkResult);
            if (checkOperation.Successful == false) return checkOperation;
            // For example, current 1.9.0 and future 1.10.0 parse and differ, so the update goes
            // ahead, while equal versions stop here.
            if (checkResult.NewVersionAvailable == false) return new OperationResult(false, "No new version available");

            //Run Update.exe 
            var update = new Process();
            update.StartInfo.FileName = PathToUpdateExe;
            update.StartInfo.Arguments = _updateArg;
            //Need this for readlines
            update.StartInfo.UseShellExecute = false;
            update.StartInfo.RedirectStandardOutput = true;
            using (Process exeProcess = update)
            {
                // Output is redirected, so it is read to its end and dropped; a full pipe would
                // block WaitForExit.
                exeProcess.Start();
                exeProcess.StandardOutput.ReadToEnd();
                
                exeProcess.WaitForExit();

                // The exit code is the only success signal here, because the output is discarded.
                if (exeProcess.ExitCode == 0)
                    return new OperationResult();
                else
                    return new OperationResult(false, "Retuncode from update.exe was not 0");
            }
        }

        /// <summary>
        /// Update with int as percent progress
        /// </summary>
        public void UpdateWithProgress(Action<UpdateProgress> progress, Action<OperationResult> finished)
        {
            // Everything below runs inside a task started with Task.Factory.StartNew, so this
            // method returns without waiting, and both callbacks run on the task's thread or on
            // output-event threads.
            var updateTask = Task.Factory.StartNew(() =>
            {
                //Prechecks
                if (File.Exists(PathToUpdateExe) == false)
                {
                    finished(new OperationResult(false, "Update.exe not found"));
                    return;
                }
                if (Directory.Exists(PathToPackages) == false)
                {
                    finished(new OperationResult(false, $"Packages folder not found ({PathToPackages})"));
                    return;
                }
                if (File.Exists(PathToReleasesFile) == false)
                {
                    finished(new OperationResult(false, $"Releases file not found ({PathToReleasesFile})"));
                    return;
                }

                //Check if new version is available
                CheckUpdateReturnParameter checkResult;
                var checkOperation = CheckForUpdate(out checkResult);
                // Each early exit calls finished once and returns, so no update process is
                // started.
                if (checkOperation.Successful == false) { finished(checkOperation); return; };
                if (checkResult.NewVersionAvailable == false) { finished(new OperationResult(false, "No new version available")); return; };

                //Run Update.exe 
                var update = new Process();
                update.StartInfo.FileName = PathToUpdateExe;
                update.StartInfo.Arguments = _updateArg;
                //Need this for readlines
                update.StartInfo.UseShellExecute = false;
                update.StartInfo.RedirectStandardOutput = true;
                using (Process exeProcess = update)
                {
                    // Each stdout line becomes one UpdateProgress. For the line "45", Progress is
                    // 45; for text, Progress is null; and Message keeps the raw line. The
                    // end-of-stream event carries null Data, which gives null in both fields.
                    exeProcess.OutputDataReceived += (sender, args) =>
                     {
                         progress(new UpdateProgress()
                         {
                             Progress = int.TryParse(args.Data, out var result) ? result : (int?)null,
                             Message = args.Data
                         });
                     };
                    exeProcess.Start();
                    // Asynchronous reading has to begin after Start, and it feeds the handler
                    // above while WaitForExit blocks.
                    exeProcess.BeginOutputReadLine();

                    // An exception thrown inside the task, such as a failed start, reaches finished
                    // as a failure through the continuation below.
                    exeProcess.WaitForExit();
                    // The parameterless WaitForExit also waits for redirected asynchronous output
                    // to drain, so progress events arrive before finished.
                    if (exeProcess.ExitCode == 0)
                        finished(new OperationResult());
                    else
                        finished(new OperationResult(false, "Retuncode from update.exe was not 0"));
                }
            });
            // Only a faulted task reaches this continuation, and it reports the first inner
            // exception's message. An exception thrown by either callback inside the task also
            // ends up here.
            updateTask.ContinueWith(task => finished(new OperationResult(false, task.Exception.InnerException.Message)), TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
