using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Lorveza.Com.THS.Data;
using Lorveza.Com.THS.Models;
using Lorveza.Com.THS.Settings;
using Newtonsoft.Json;

namespace Lorveza.Com.THS.Utilities
{
    /// <summary>
    /// Clinical symptom checklists: seeding the server from the shipped data file, and caching an
    /// ailment's checklist locally, one JSON list per interface language under "{ailment}-{lang}".
    /// </summary>
    public static class ClinicalSymptoms
    {
        // Embedded data file: ClinicalSymptom rows, one per symptom and language.
        const string SymptomsDataFile = "Lorveza.Com.THS.Utilities.ClinicalSymptoms.json";

        public static Dictionary<string, int> AilmentCode { get; } = new Dictionary<string, int>
        {
            ["covid-19"] = 19
        };

        /// <summary>
        /// Downloads the ailment's symptoms for every interface language and stores them locally;
        /// false if any language has none or the download fails.
        /// </summary>
        public static async Task<bool> GetSymptoms(int ailmentCode)
        {
            try
            {
                foreach (var language in App.LocalizationIndex.Keys)
                {
                    var symptoms = await DbClinicalSymptoms.Instance.GetSymptomsByAilmentCodeAndLanguageAsync(ailmentCode, language);
                    if (symptoms.Count == 0)
                        return false;

                    await DbLocalSettings.Instance.SaveItemAsync(new LocalDbSetting
                    {
                        Key = $"{ailmentCode}-{language}",
                        StringValue = JsonConvert.SerializeObject(symptoms),
                        DateTimeValue = DateTime.Now.Ticks
                    });
                }

                if (!AppSettings.DownloadedAilmentSymptoms.Contains(ailmentCode.ToString()))
                    AppSettings.DownloadedAilmentSymptoms += $"{ailmentCode};";
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Posts the symptoms of the shipped data file to the server. Rows already there (same
        /// ailment, language and sequence number) are skipped unless isForced; delayTime (ms) is
        /// a pause between posts. True when every post succeeded.
        /// </summary>
        public static async Task<bool> Init(bool isForced = false, int delayTime = 0)
        {
            int errorCount = 0;
            try
            {
                List<ClinicalSymptom> symptoms;
                using (var stream = typeof(ClinicalSymptoms).Assembly.GetManifestResourceStream(SymptomsDataFile))
                using (var reader = new StreamReader(stream))
                {
                    symptoms = JsonConvert.DeserializeObject<List<ClinicalSymptom>>(reader.ReadToEnd());
                }

                var existing = await DbClinicalSymptoms.Instance.GetClinicalSymptomsAsync();
                var now = DateTime.UtcNow;
                foreach (var symptom in symptoms)
                {
                    if (!isForced && existing.Any(x => x.AilmentCode == symptom.AilmentCode
                        && x.Language == symptom.Language && x.SequenceNumber == symptom.SequenceNumber))
                        continue;

                    symptom.CreatedAt = symptom.UpdatedAt = now;
                    if (!await DbClinicalSymptoms.Instance.SaveClinicalSymptomAsync(symptom, true))
                    {
                        errorCount++;
                    }
                    await Task.Delay(delayTime);
                }
            }
            catch (Exception)
            {
                return false;
            }
            return errorCount == 0;
        }
    }
}
