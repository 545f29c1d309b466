using System.Threading.Tasks;
using Xamarin.Forms;
using System.Collections.Generic;
using Lorveza.Com.THS.Enums;
using Lorveza.Com.THS.Data;
using Lorveza.Com.THS.Strings;
using Lorveza.Com.THS.Models;
using Lorveza.Com.THS.Settings;
using System.Linq;

namespace Lorveza.Com.THS.Tips
{
    /// <summary>
    /// One-time usage tips. Viewed state is stored as a settings record keyed "lang-tipName", e.g.
    /// "en-AddTelNum"; text comes from the built-in table.
    /// </summary>
    public static class TipMessage
    {
        static Dictionary<string, TitleMessage> tipEntry;
        static TipMessage()
        {
            TipMessageInit();
        }
        
        // Return (Title, Message, tipKey) string tuple if not viewed already. Return (empty, empty, tipKey) if tip viewed already
        // tipKey is the key in persistent storage (not shown to user), in language-tipName format
        public static async Task<(string, string, string)> GetIfNotViewed(string tipName, string lang)
        {
            string tipKey = lang + '-' + tipName; // Key for tipName in relevant interface language
            if (await DbLocalSettings.Instance.IsItemKeyExists(tipKey)) // Item already stored: StringValue "TipMessage", DateTimeValue viewed time/date
            {                                       // Note DateTimeValue is an informational field that shows when tip was viewed. Else not used.
                return ("", "", tipKey); // Then returned (empty, empty). Tip message has already been seen
            }
            // Unknown name or language gives an empty title, which ShowTip treats as nothing to
            // show.
            TitleMessage tip = tipEntry.ContainsKey(tipKey) ? tipEntry[tipKey] : null;
            if (tip != null) // Found title message in language lang
            {
                return (tip.Title, tip.Message, tipKey); // Return to caller: title and message
            }
            return ("", "", tipKey); // No message in language. Return (empty, empty)
        }

        // Mark tip as viewed, last viewed now
        public static async Task<int> SetAsViewed(string tipName, string lang)
        {
            LocalDbSetting writeItem = new LocalDbSetting { Key = lang+'-'+tipName, StringValue = "TipMessage", DateTimeValue = System.DateTime.Now.Ticks };
            return await DbLocalSettings.Instance.SaveItemAsync(writeItem);
        }

        // Restore marks tips as not-viewed, so that they will show again. Deletes all tip-viewed records
        public static async Task Restore(bool showPrompt = true)
        {
            // With no records the reminder flag is still cleared, and the prompt tells there was
            // nothing to restore.
            List<LocalDbSetting> tipKeys = await DbLocalSettings.Instance.GetAllTipKeysAsync(); // Get record for each displayed tip. Keys are language-coded. Eg: 'en-InitialTip'
            if (tipKeys == null)
            {
                return;
            }
            foreach (LocalDbSetting key in tipKeys) // Delete all tip records
            {
                await DbLocalSettings.Instance.DeleteItemAsync(key);
            }
            AppSettings.IsClinicalAdminReminderHidden = false; // Show the clinical admin reminder again, if applicable
            if (!showPrompt)
                return;

            // prompt to confirm action
            if (tipKeys.Count > 0)
            {
                await Application.Current.MainPage.DisplayAlert(AppStrings.AppName, AppStrings.RestoreTipsDone, AppStrings.OK);
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert(AppStrings.AppName, AppStrings.RestoreTipsNote, AppStrings.OK);
            }
        }

        public static async Task<bool> ShowTip(string tipName, string lang)
        {
            (string tipTitle, string tipMessage, string tipKey) = await GetIfNotViewed(tipName, lang); // Get tipTitle and tipMessage for interface language and set tipKey for same
            if (string.IsNullOrEmpty(tipTitle))
            {
                return false; // False because help tip not shown
            }
            // Tips whose name contains "AddTelNum" fill {0} with the built profile's first name;
            // for other tips, braces in the text are left untouched.
            string tipBody = tipName.Contains("AddTelNum") ? string.Format(tipMessage, App.BuildProfile.FirstName) : tipMessage; // Insert first name in text string, if special tip
            await AppShell.DisplayPromptAsync(tipTitle, tipBody, 600, AlertMessageType.TipOfUsage);
            // Recorded only after the prompt finishes, so a tip that is interrupted may show
            // again.
            await SetAsViewed(tipName, lang); // Make sure same tip message is not repeated. Set current date-time in record for tipKey for this tip
            return true; // True because help tip shown (i.e. command successful)
        }

        /// <summary>
        /// Keys must match the "lang-tipName" format built in GetIfNotViewed; a tip missing for a
        /// language is never shown in that language.
        /// </summary>
        static void TipMessageInit()
        {
            tipEntry = new Dictionary<string, TitleMessage>
            {
                ["en-InitialTip"] = new TitleMessage { Title = "I Will Help You With Tips!", Message = "From time to time, when I find it necessary, I will assist you by displaying Help text like this one. You can hide such Help text, or Tip, simply by tapping anywhere in this coloured box or on X to right." },
                ["om-InitialTip"] = new TitleMessage { Title = "Gorssaa Nin Si Qarqaara!", Message = "Dabree dabree, yoo barbaachisaa tahe, gorsaa akka kanaa mulhisuu dhan si qarqaara. Gorsaa kana dhoksuui, rogarffee halluu kana bakkuma tahe yokin X kara mirggaa xuqadhu. " },
                ["am-InitialTip"] = new TitleMessage { Title = "በአጋዥ ምክሮች እረዳዎታለሁ!", Message = "አልፎ አልፎ፤ አስፈላጊ ከሆነ፤ እንደዚህ አይነት አጋዥ ምክር በማሳየት እረዳዎታለሁ። እንደዚህ አይነቱን አጋዥ ምክር ለመደበቅ ይህንን ቀለማዊ አራት ማዕዘን ወይም በስተቀኝ ያለዉን X ይንኩ። " },
                ["en-AddTelNum"] = new TitleMessage { Title = "Tip on Telephone Number", Message = "If {0} has a telephone number, you can add it above in place of your own number.\n\nThat way, telephone calls to {0} will go direct to that number." },
                ["om-AddTelNum"] = new TitleMessage { Title = "Gorssa Lak. Talafoona", Message = "Lakkoofsi talafoona {0} yoo jirate, bakka talafoona kee titti galchuu dandeecha.\n\nAkkas yoo tahe, bilbillii {0} karaa lakkoofssa san deema jechuudha." },
                ["am-AddTelNum"] = new TitleMessage { Title = "ስለ ስልክ ቁጥር አጋዥ ምክር", Message = "{0} ስልክ ቁጥር ካላቸው በእርስዎ ቁጥር ምትክ እላይ ይመዝግቡት።\n\nእንዲህ ከተመዘገበ የ{0} ጥሪ ሁሉ ወደዛ ስልክ ይሄዳል ማለት ነው።" },
                ["en-SortingGlossary"] = new TitleMessage { Title = "Tip on Sorting", Message = "You can also sort word entries in English. Just tap on the 'English heading. Likewise, tap on 'Oromo' heading to sort in Afan Oromo." },
                ["om-SortingGlossary"] = new TitleMessage { Title = "Gorssa Jechoolee Tarreessuu", Message = "Jechoolee Ingliiffaa'n tarreesuu'fi mataaduree 'English' jedhu tuqi. Akkasuma, Afaan Oromoo'tin tarreesuu'fi mataaduree 'Oromo' jedhu tuqi." },
                ["am-SortingGlossary"] = new TitleMessage { Title = "ስለ ቃላቶች መደርደር አጋዥ ምክር", Message = "ቃላቶችን በእንግሊዝኛ ለመደርደር 'English' የሚለዉን አርዕስት ይንኩ። እንዲሁም ቃላቶችን በአፋን ኦሮሞ ለመደርደር 'Oromo' የሚለዉን አርዕስት ይንኩ።" }
            };
        }

        internal class TitleMessage
        {
            public string Title { set; get; }
            public string Message { set; get; }
        }
    }
}
