using System.Reflection;

[assembly: AssemblyCompany("Example Software Ltd.")]
[assembly: AssemblyConfiguration("Debug")]
[assembly: AssemblyCopyright("Copyright © Example Software 2013")]
[assembly: AssemblyFileVersion("1.0.0.22")]
[assembly: AssemblyProduct("PubOperate")]
[assembly: AssemblyTitle("PubOperate")]
[assembly: AssemblyTrademark("Example Software")]
[assembly: AssemblyVersion("1.0.0.22")]
