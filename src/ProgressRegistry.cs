/*
 * Keeps a per-name, per-index running value as text under a local-machine registry key. Callers
 * read the stored value, then hand it to WriteProgress with a new sample, which blends the two and
 * saves the result.
 */
using System;
using System.Text;
using Microsoft.Win32;

class ProgressRegistry
{
    const string ProgressKeyPath = "SOFTWARE\\Quabevel\\LuTest\\Progress";

    public static double ReadProgress(string name, int index)
    {
        if (name==null || name.Length == 0)
            return 0;

        using RegistryKey key = Registry.LocalMachine.OpenSubKey(ResourceStrings.GetString(5901));
        if (key == null)
            return 0;

        // This is the same value name WriteProgress builds, so both reach one entry.
        string valueName = name + ResourceStrings.GetString(5935) + index;
        return double.Parse((string)key.GetValue(valueName, ResourceStrings.GetString(639)));
    }

    public static void WriteProgress(string name, int index, double average, double sample)
    {
        if (name == null || name.Length == 0)
            return;

        RegistryKey key = Registry.LocalMachine.OpenSubKey(ResourceStrings.GetString(5901), true);
        string valueName = name + ResourceStrings.GetString(5935) + index;

        double value;
        // Zero means there is no history, so the sample is stored as is; otherwise the value moves
        // 5% toward the sample, so average 10 and sample 20 give 10.5.
        if (average==0)
            value = sample;
        else
            value = average + (sample - average) * 0.05;

        if (key == null)
            key = Registry.LocalMachine.CreateSubKey(ResourceStrings.GetString(5901));
        if (key != null)
        {
            key.SetValue(valueName, value.ToString(ResourceStrings.GetString(5937)), RegistryValueKind.String);
            key.Close();
        }
        System.Diagnostics.Debug.WriteLine(string.Format(ResourceStrings.GetString(5940), valueName, value));

    }
}
