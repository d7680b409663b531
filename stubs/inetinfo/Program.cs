// Stand-in for IIS's inetinfo.exe, which is not on this machine: an empty program whose only use is
// the file version it carries (FileVersion in inetinfo.csproj, IIS 6's by default).
class Program
{
    static void Main() { }
}
