// The plug-in host's part and no more: loads the update scheduler, answers its keep-alive, tells it of
// changed settings for each line read, and disposes it when the input ends.
using System;
using LANDETRO.Common.WCF.Base;
using LANDETRO.FaxMaker.WCF.UpdateScheduler.Service;

using (var plugin = new PluginMain())
{
    ((IServiceBaseCommon)plugin).Alive();

    while (Console.ReadLine() != null)
        plugin.CalculateNextJobRun();
}
