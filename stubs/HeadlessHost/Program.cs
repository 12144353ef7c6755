// Stand-in for the MAUI platform: runs the app headless, reading commands from standard input, one a line (see HeadlessApp).
using HeadlessHost;

var data = args.SkipWhile(a => a != "--data").Skip(1).FirstOrDefault() ?? Path.Combine(Path.GetTempPath(), "leftforyou-data");
using var app = new HeadlessApp(data, Console.Out, Console.ReadLine);
while (Console.ReadLine() is { } line)
{
    app.Run(line);
    if (line.Trim() == "quit") break;
}
