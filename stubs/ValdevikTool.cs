// Stand-in for VALDEVIK TOOL.exe, the main tool that the launcher starts; these files do not hold it.
using System;

static class ValdevikTool
{
    private static int Main()
    {
        Console.WriteLine(Environment.CurrentDirectory);
        return 0;
    }
}
