// Checks the releases address given as the argument for a newer version, and applies it with progress.
// Run it from the installed app's version folder (app-<version>), beside ..\Update.exe.
using EasDataTransfer.DTO.Common;
using SquirrelReleaseHelperStandard;

var helper = new SquirrelUpdateHelper(args[0]);
var check = helper.CheckForUpdate(out var versions);
if (check.Successful == false)
{
    Console.WriteLine(check.Message);
    return 1;
}
Console.WriteLine($"Installed: {versions.CurrentVersion}, newest: {versions.FutureVersion}");
if (versions.NewVersionAvailable == false)
{
    Console.WriteLine("No update available");
    return 0;
}

var finished = new TaskCompletionSource<OperationResult>();
helper.UpdateWithProgress(progress =>
{
    if (progress.Progress.HasValue)
        Console.WriteLine($"Progress: {progress.Progress}%");
}, finished.SetResult);
var result = await finished.Task;
Console.WriteLine(result.Successful ? "Update applied" : result.Message);
return result.Successful ? 0 : 1;
