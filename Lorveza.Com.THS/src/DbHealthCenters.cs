/*
 * Exposes health-center records from a RestService<HealthCenter> through one static Instance, and
 * builds the list of display names that callers bind to. GetKeyedHealthCentersAsync loads all
 * centers and sorts them by ShortName. It formats each center as a localized name with its
 * CenterId in brackets and works out which entry should be preselected. The other lookups either
 * forward to the service or filter the full list in memory. Several lookups pass a category number
 * with the id, and the same numbers recur across the other Db classes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

using Lorveza.Com.THS.Models;
using Lorveza.Com.THS.Strings;
using Lorveza.Com.THS.Extensions;
using Lorveza.Com.THS.Settings;
using Lorveza.Com.THS.Interface;
namespace Lorveza.Com.THS
{
    public class DbHealthCenters
    {
        private RestService<HealthCenter> _restService;

        public static DbHealthCenters Instance { get;private set;} = new DbHealthCenters(new RestService<HealthCenter>());

        private DbHealthCenters(RestService<HealthCenter> service)
        {
            _restService = service;

        }
        public Task<List<HealthCenter>> GetHealthCentersAsync()
        {
            return _restService.GetAllItemsAsync();
        }
        public Task<HealthCenter> GetHealthCenterByIdAsync(int id)
        {
            return _restService.GetItemByIdAsync(id);
        }
        /// <summary>
        /// Returns the formatted names and the index of the entry to select, or -1 when nothing
        /// matched. AppSettings.WindowsLicensedHealthCenterId decides when it is above zero.
        /// userHealthCenterId is used only when that setting is exactly zero.
        /// </summary>
        public async Task<(ObservableCollection<string> centerNames, int licensedHealthCenterIndex)> GetKeyedHealthCentersAsync(string lang = "",bool ignoreOutsideOfPilotArea=false,int userHealthCenterId=0)
        {
            // A null or empty lang falls back to the app's current language.
            if (string.IsNullOrEmpty(lang))
                lang = AppStrings.AppLanguage;

            ObservableCollection<String> centerNames = new ObservableCollection<string>();
            int licensedHealthCenterIndex = -1;
            try
            {
                // Sorting happens before indexing, so the returned index refers to ShortName
                // order, not server order.
                List<HealthCenter> centers = (await GetHealthCentersAsync()).OrderBy(x => x.ShortName).ToList();
                string outOfPIlotHC=string.Empty,AdminHC = string.Empty;
                for(int i=0;i< centers.Count;i++)
                {
                    // FullName is read as pieces separated by '|', and langIndex picks one, so
                    // "A|B" with index 1 gives "B". If there are too few pieces the array index
                    // throws, and the catch below absorbs it.
                    string[] names = centers[i].FullName.Splits("|");
                    int langIndex = App.LocalizationIndex[lang];
                    // Centers 9999 and 9998 are held back rather than added in sort order, so they
                    // can be placed first and last after the loop.
                    if (centers[i].CenterId==9999)
                    {
                        if(!ignoreOutsideOfPilotArea)
                             outOfPIlotHC =  string.Format("{0} [{1}]", names[langIndex], centers[i].CenterId);
                    }
                    else if(centers[i].CenterId==9998)
                    {
                       if (AppSettings.IsAdminModeEnabled)
                            AdminHC = string.Format("{0} [{1}]", names[langIndex], centers[i].CenterId);


                    }
                    else
                    {
                        centerNames.Add(string.Format("{0} [{1}]", names[langIndex], centers[i].CenterId));



                        // Only the first match sets the index; later matching entries leave it
                        // unchanged.
                        if(licensedHealthCenterIndex == -1 && AppSettings.WindowsLicensedHealthCenterId > 0)
                        {
                          
                            if (AppSettings.WindowsLicensedHealthCenterId == centers[i].CenterId)
                            {
                                // The position in centerNames, which leaves out 9999 and 9998.
                                licensedHealthCenterIndex = centerNames.Count - 1;
                            }

                        }
                        else if( licensedHealthCenterIndex == -1 && AppSettings.WindowsLicensedHealthCenterId ==0  && userHealthCenterId == centers[i].CenterId)
                        {
                                licensedHealthCenterIndex = centerNames.Count - 1;

                        }

                    }


                }
               // Example: sorted A(5), B(9999), C(7), D(9998) with licensed id 7 gives [A [5], C
               // [7]] and index 1 after the loop. Inserting B at the front moves C to position 2,
               // so the index is raised to follow it.
               if (!string.IsNullOrEmpty(outOfPIlotHC))
                {
                    centerNames.Insert(0, outOfPIlotHC);
                    licensedHealthCenterIndex+=1;

                }

                if (!string.IsNullOrEmpty(AdminHC))
                {
                    // Adding to the end does not move earlier entries, so the index stays.
                    centerNames.Add(AdminHC);

                }


            }
            catch(Exception)
            {
            }

            // Any exception inside the try leaves the list and index as far as they had been
            // built, so callers receive a partial result instead of an error.
            return (centerNames, licensedHealthCenterIndex);
        }
           

           
                

        /// <summary>
        /// ToDictionary throws if two centers share a CenterId, and that exception reaches the
        /// caller.
        /// </summary>
        public async Task<Dictionary<int,string>> GetHealthCentersKeyedByCenterIdShortNameAsync()
        {
            return  (await GetHealthCentersAsync()).ToDictionary(k => k.CenterId,v=>v.ShortName);
            
        }

        /// <summary>
        /// Compares ShortName exactly and case-sensitively and returns the first hit. No match, or
        /// any failure while loading, gives null.
        /// </summary>
        public async Task<HealthCenter> GetHealthCenterByShortNameAsync(string name)
        {
            try
            {
                return (await GetHealthCentersAsync()).Where(item => item.ShortName == name).FirstOrDefault();

            }
            catch(Exception)
            {
                
                return null;
            }


        }

        public Task<HealthCenter> GetHealthCenterByCenterIdAsync(int id)
        {
            // Sends category 21 with the id, unlike GetHealthCenterByIdAsync, which uses the
            // single-id overload.
            return _restService.GetItemByIdAsync(21,id);
        }

        public Task<HealthCenter> GetHealthCenterByMemberIdAsync(int id)
        {
            // Sends category 10 with the id.
            return _restService.GetItemByIdAsync(10, id);
        }
        public Task<bool> SaveHealthCenterAsync(HealthCenter item, bool isNewItem = false)
        {
            return _restService.SaveItemAsync(item, isNewItem);
        }

        public Task<bool> DeleteHealthCenterAsync(HealthCenter item)
        {
            return _restService.DeleteItemAsync(item.Id);
        }

    }
}
