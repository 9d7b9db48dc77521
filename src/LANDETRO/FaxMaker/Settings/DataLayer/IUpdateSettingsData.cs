/*
 * Read access to the stored update settings; disposing releases what the store holds open.
 */
using System;

namespace LANDETRO.FaxMaker.Settings.DataLayer
{
    public interface IUpdateSettingsData : IDisposable
    {
        UpdatesConfiguration GetUpdateSettings();
    }
}
