/*
 * Holds one clinical symptom record (ailment code, ordering, language-specific text, cache and
 * version data) that SQLite stores as a row and Newtonsoft serializes as JSON. Only
 * SupplInfoExists raises change notifications, and both libraries skip it, so its value lives only
 * in memory.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using SQLite;
using Newtonsoft.Json;

namespace Lorveza.Com.THS.Models
{
public class ClinicalSymptom : INotifyPropertyChanged
{
    #region Properties
    public int Id
    { get; set; }

    public int AilmentCode
    { get; set; }

    public int RankingOrder
    { get; set; }

    public int SequenceNumber
    { get; set; }
    public string Language
    { get; set; } = string.Empty;
    public string AilmentName
    { get; set; } = string.Empty;
    public string AilmentLocalName
    { get; set; } = string.Empty;
    public string SymptomDesc
    { get; set; } = string.Empty;
    public bool IsYesNoResponse
    { get; set; }

    private bool _supplInfoExists;
    [JsonIgnore]
    [Ignore]
    public bool SupplInfoExists 
    { 
               get
                {
                   return this._supplInfoExists;
               }
               set
               {
                    this._supplInfoExists = value;
                    // CallerMemberName supplies "SupplInfoExists" as the property name, so
                    // listeners can tell which property changed.
                    RaisePropertyChanged();
               }
    }

    public string SupplInfo
    { get; set; } = string.Empty;
    /// <summary>
    /// Stays at 7 unless stored or deserialized data sets another value.
    /// </summary>
    public int MaxLocalCacheDays
    { get; set; } = 7;

    public string ClinicalSysVersion
    { get; set; } = string.Empty;
    public bool IsEntryActive
    { get; set; }
    public string Comments
    { get; set; }
    public DateTimeOffset? CreatedAt
    { get; set; }
    public DateTimeOffset? UpdatedAt
    { get; set; }
    #endregion
    #region Methods
    public override string ToString()
    {
        // For example, AilmentName "Fever" with AilmentCode 12 gives "Fever (12)".
        return $"{AilmentName} ({AilmentCode})";
    }
    #endregion
    #region Events
    public event PropertyChangedEventHandler PropertyChanged;
    protected void RaisePropertyChanged([CallerMemberName] string name = null)
    {
       // With no subscribers the event is null, so nothing is raised.
       if (PropertyChanged != null)
        {
          PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
   }
    #endregion
}
}
