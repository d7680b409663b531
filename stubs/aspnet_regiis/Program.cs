// Stand-in for Windows' aspnet_regiis.exe, which is not on this machine: it registers nothing and
// only appends the arguments it got, one run a line, to aspnet_regiis.args in its current directory.
using System.IO;

class Program
{
    static void Main(string[] args)
    {
        File.AppendAllText("aspnet_regiis.args", string.Join(" ", args) + "\n");
    }
}
