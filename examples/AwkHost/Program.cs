// Does the host application's part: loads the AWK language core, hands it a script and writes the C
// it generates, or prints the language manual.
using AwkCore;
using LanguageCore;

ILanguageCore core = new AwkLanguageCore();

if (args is ["--manual"])
{
    Console.Write(core.GetManualMarkdown());
    return 0;
}

if (args is not [var path])
{
    Console.Error.WriteLine("Usage: AwkHost SCRIPT.awk | AwkHost --manual");
    return 1;
}

if (!core.SourceExtensions.Contains(Path.GetExtension(path)))
{
    Console.Error.WriteLine($"{core.Name} takes {string.Join(", ", core.SourceExtensions)} files, not '{path}'.");
    return 1;
}

try
{
    Console.Write(core.GenerateC(File.ReadAllText(path)));
    return 0;
}
catch (FormatException error)
{
    Console.Error.WriteLine(error.Message);
    return 1;
}
