/*
 * Tracks a six-month trial from first run: the constructor stores the current UTC time only if no
 * value exists, IsTrialValid compares the present time with that time plus six months, and
 * ClearTrialPeriod deletes the key so the next InitializeTrial starts a new period.
 */
using System;
using System.Collections.Generic;

namespace BelvoFen.Classes
{
    public class TrialManager
    {
        private const string InstallationDateKey = "InstallationDate";
        private const int TrialPeriodMonths = 6;

        public TrialManager()
        {
          InitializeTrial();
        }

        public void InitializeTrial()
        {
            if (!Preferences.ContainsKey(InstallationDateKey))
            {
                Preferences.Set(InstallationDateKey, DateTime.UtcNow.ToString("o"));
            }
        }

        public bool IsTrialValid()
        {
            DateTime installationDate = GetInstallationDate();
            return DateTime.UtcNow < installationDate.AddMonths(TrialPeriodMonths);
        }

        private DateTime GetInstallationDate()
        {
            // With the key removed, Get returns null and DateTime.Parse throws, so InitializeTrial
            // must run after ClearTrialPeriod before IsTrialValid; RoundtripKind restores the UTC
            // kind written by the "o" format.
            string dateString = Preferences.Get(InstallationDateKey, null);
            return DateTime.Parse(dateString, null, System.Globalization.DateTimeStyles.RoundtripKind);
        }

        public void ClearTrialPeriod()
        {
            Preferences.Remove(InstallationDateKey);
        }
    }
}
