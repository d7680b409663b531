#!/usr/bin/env bash
# Builds the installer and its stand-ins, lays out an installed site in out/ as Mono sees the
# code's Windows paths, runs InstallUtil on its DLL, then prints Install.log and what the
# aspnet_regiis stand-in recorded.
set -eu
cd "$(dirname "$0")"
for p in src stubs/aspnet_regiis stubs/inetinfo; do dotnet build -v q -nologo -clp:NoSummary "$p"; done
rm -rf out && mkdir -p out && cd out
mkdir -p 'site\bin' 'site\App_Data' 'site\Word\ShiJuan' path 'C:/WINDOWS/Microsoft.NET/Framework/v2.0.50727\'
touch 'site\App_Data\Aspnetdb.sdf' 'site\App_Data\shiti.sdf' 'site\App_Data\ShiTiInfo.xml'
cp ../src/bin/Debug/net48/ShitiInstallNew.dll 'site\bin/'
cp ../stubs/inetinfo/bin/Debug/net48/inetinfo.exe '\inetsrv\inetinfo.exe'
# Mono looks aspnet_regiis.exe up on PATH, then runs it from the working directory.
cp ../stubs/aspnet_regiis/bin/Debug/net48/aspnet_regiis.exe path/
cp path/aspnet_regiis.exe 'C:/WINDOWS/Microsoft.NET/Framework/v2.0.50727\/'
chmod +x path/aspnet_regiis.exe
PATH="$PWD/path:$PATH" mono /usr/lib/mono/4.5/installutil.exe 'site\bin/ShitiInstallNew.dll'
echo "--- Install.log"; cat 'site\Install.log'
echo "--- aspnet_regiis got"; cat 'C:/WINDOWS/Microsoft.NET/Framework/v2.0.50727\/aspnet_regiis.args' 2>/dev/null || echo "(not run)"
