// Stand-in for the Update.exe that an installed app has in its root folder, beside packages/ and
// app-<version>/. It answers --checkForUpdate=<feed folder> and --update=<feed folder> from RELEASES
// files, whose lines read "SHA1 FILENAME SIZE" with FILENAME "<App>-<version>-full.nupkg"; the
// update copies the newer package files and lines into packages/, without unpacking them.
using System.Text.Json;

var root = AppContext.BaseDirectory;
var packages = Path.Combine(root, "packages");
var arg = args.Length > 0 ? args[0] : "";
var check = arg.StartsWith("--checkForUpdate=");
if (!check && !arg.StartsWith("--update="))
{
    Console.WriteLine("Usage: Update.exe --checkForUpdate=<feed folder> | --update=<feed folder>");
    return 1;
}
var feed = arg.Substring(arg.IndexOf('=') + 1);
if (!File.Exists(Path.Combine(feed, "RELEASES")))
{
    Console.WriteLine($"No RELEASES file in the feed {feed}");
    return 1;
}

var current = ReadReleases(packages).Max(release => release.Version);
var toApply = ReadReleases(feed).Where(release => release.Version > current).OrderBy(release => release.Version).ToList();

if (check)
{
    Console.WriteLine(0);
    Console.WriteLine(JsonSerializer.Serialize(new
    {
        currentVersion = current.ToString(),
        futureVersion = (toApply.Count > 0 ? toApply[^1].Version : current).ToString(),
        releasesToApply = toApply.Select(release => new { version = release.Version.ToString(), releaseNotes = "" })
    }));
    return 0;
}

for (var i = 0; i < toApply.Count; i++)
{
    var package = Path.Combine(feed, toApply[i].FileName);
    if (!File.Exists(package))
    {
        Console.WriteLine($"Package not found in the feed: {package}");
        return 1;
    }
    File.Copy(package, Path.Combine(packages, toApply[i].FileName), true);
    File.AppendAllLines(Path.Combine(packages, "RELEASES"), new[] { toApply[i].Line });
    Console.WriteLine((i + 1) * 100 / toApply.Count);
}
return 0;

static List<(string Line, string FileName, Version Version)> ReadReleases(string folder) =>
    (from line in File.ReadAllLines(Path.Combine(folder, "RELEASES")).Select(line => line.Trim())
     where line != ""
     let fileName = line.Split(' ')[1]
     select (line, fileName, Version.Parse(fileName.Replace("-full.nupkg", "").Split('-').Last()))).ToList();
