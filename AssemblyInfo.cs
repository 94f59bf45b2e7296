using System.Reflection;
using PluginCore;

[assembly: AssemblyVersion(PluginConstants.CURRENT_VERSION)]
[assembly: AssemblyCompany(PluginConstants.COMPANY_NAME)]
[assembly: AssemblyCopyright(PluginConstants.COPYRIGHT)]
