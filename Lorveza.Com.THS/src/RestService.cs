/*
 * Generic REST client that reads and writes items of type T at URLs built from CONSTANT templates,
 * using the type's short name as the resource segment. Each instance owns one HttpClient and one
 * System.Text.Json options object, and all its calls share them. The readers follow one pattern:
 * GET, deserialize on a success status, and swallow exceptions, so callers see an empty list, null
 * or default(T) instead. The single-item helpers wrap the list readers and take the first element.
 * SendPushNotificationAsync and RunCustomCommandAsync post JSON with ZUMO-API-VERSION and AppVer
 * query parameters and parse the reply with Newtonsoft.Json.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

using Lorveza.Com.THS.Constants;
using Lorveza.Com.THS.Models;
using Microsoft.AspNetCore.WebUtilities;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using System.Linq;

namespace Lorveza.Com.THS
{
    /// <summary>
    /// T decides the resource name and the JSON shape. GetDuplicateMemberAsync and
    /// RunCustomCommandAsync ignore T and use fixed resource names.
    /// </summary>
    public class RestService<T>
    {
        /// <summary>
        /// Reused for every request of this instance; each new instance creates its own client.
        /// </summary>
        HttpClient _client;
        JsonSerializerOptions _serializerOptions;
        string _dataModelType { get; set; }

        public RestService()
        {
            _client = new HttpClient();
            // The camel-case policy applies when reading as well as writing, and matching stays
            // case-sensitive. A property Name therefore reads only from the key name.
            _serializerOptions = new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                WriteIndented = true
            };

            // For example, RestService<Member> gives Member, while a generic argument such as
            // List<int> gives List`1.
            _dataModelType = typeof(T).Name;
        }

        /// <summary>
        /// A failed request, an error status, an empty body or an exception all leave the empty
        /// list. Only a body of JSON null produces null.
        /// </summary>
        public async Task<List<T>> GetAllItemsAsync()
        {
            List<T> items = new List<T>();
            // The template takes the type name as its first format argument.
            var uri = new Uri(string.Format(CONSTANT.RestUrl, _dataModelType));
            try
            {
                var response = await _client.GetAsync(uri);
                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    if (string.IsNullOrEmpty(content))
                        return items;

                    items = JsonSerializer.Deserialize<List<T>>(content, _serializerOptions);
                }
            }
            catch (Exception ex)
            {

            }

            return items;
        }

        /// <summary>
        /// Returns default(T), which is null for reference types, on failure or an empty body.
        /// </summary>
        public async Task<T> GetItemByIdAsync(int id)
        {
            var uri = new Uri(string.Format(CONSTANT.RestUrlWithId, _dataModelType, id));
            T item = default(T);
            try
            {
                var response = await _client.GetAsync(uri);
                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    if( string.IsNullOrEmpty(content))
                        return item;

                    item = JsonSerializer.Deserialize<T>(content, _serializerOptions);
                }
            }
            catch (Exception ex)
            {

            }

            return item;
        }

        /// <summary>
        /// First element of the list reader, or default(T) when that list is null or empty.
        /// </summary>
        public async Task<T> GetItemByIdAsync(string cat, string id)
        {
            var list = await GetItemsAsync(cat, id);
            return list == null ? default(T) : list.FirstOrDefault();
        }

        public async Task<T> GetItemByIdAsync(int cat, int id)
        {
            var items = await GetItemByCatAndIdAsync(cat, id);
            if (items == null)
                return default(T);
            if (items.Count >= 1)
                return items[0];
            return default(T);
        }

        /// <summary>
        /// Unlike GetAllItemsAsync, this starts from null. Failure therefore gives null, while an
        /// empty JSON array gives an empty list, so callers can tell the two apart.
        /// </summary>
        public async Task<List<T>> GetItemByCatAndIdAsync(int cat, int id)
        {
            var uri = new Uri(string.Format(CONSTANT.RestUrlWithCategoryAndId, _dataModelType, cat, id));
            List<T> items = null;
            try
            {
                var response = await _client.GetAsync(uri);
                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    if (string.IsNullOrEmpty(content))
                        return items;

                    items = JsonSerializer.Deserialize<List<T>>(content, _serializerOptions);
                }
            }
            catch (Exception ex)
            {

            }

            return items;
        }

        /// <summary>
        /// String overload of the category reader; GetItemByIdAsync(string, string) takes its first
        /// element.
        /// </summary>
        public async Task<List<T>> GetItemsAsync(string cat, string id)
        {
            var uri = new Uri(string.Format(CONSTANT.RestUrlWithCategoryAndId, _dataModelType, cat, id));
            List<T> items = null;
            try
            {
                var response = await _client.GetAsync(uri);
                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    if (string.IsNullOrEmpty(content))
                        return items;

                    items = JsonSerializer.Deserialize<List<T>>(content, _serializerOptions);
                }
            }
            catch (Exception ex)
            {

            }

            return items;
        }

        /// <summary>
        /// Overload with an int category and a string id, using the same URL template and
        /// null-on-failure rule.
        /// </summary>
        public async Task<List<T>> GetItemByCatAndIdAsync(int cat, string id)
        {
            var uri = new Uri(string.Format(CONSTANT.RestUrlWithCategoryAndId, _dataModelType, cat, id));
            List<T> items = null;
            try
            {
                var response = await _client.GetAsync(uri);
                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    if (string.IsNullOrEmpty(content))
                        return items;

                    items = JsonSerializer.Deserialize<List<T>>(content, _serializerOptions);
                }
            }
            catch (Exception ex)
            {

            }

            return items;
        }

        /// <summary>
        /// Posts when isNewItem is true and puts otherwise, both to the collection URL with no id,
        /// so the server must identify the item from its body. A serialization or network failure
        /// returns false.
        /// </summary>
        public async Task<bool> SaveItemAsync(T item, bool isNewItem = false)
        {
            var uri = new Uri(string.Format(CONSTANT.RestUrl, _dataModelType));

            try
            {
                string jsonStr = JsonSerializer.Serialize<T>(item, _serializerOptions);
                var content = new StringContent(jsonStr, Encoding.UTF8, "application/json");

                HttpResponseMessage respond = null;

                if (isNewItem)
                {
                    respond = await _client.PostAsync(uri, content);
                }
                else
                {
                    respond = await _client.PutAsync(uri, content);
                }

                return respond.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                return false;
            }
        }


        /// <summary>
        /// Posts to the fixed Member resource regardless of T and returns the server's reply as a
        /// Member. It returns null on an error status or an exception.
        /// </summary>
        public async Task<Member> GetDuplicateMemberAsync(Member item)
        {
            var uri = new Uri(string.Format(CONSTANT.RestUrl, "Member"));

            string jsonStr = JsonSerializer.Serialize<Member>(item, _serializerOptions);
            // The JSON is already built, so the parameter is reused as the result and starts as
            // null for the failure paths.
            item = null;
            try
            {
                var content = new StringContent(jsonStr, Encoding.UTF8, "application/json");

                HttpResponseMessage respond = null;

                respond = await _client.PostAsync(uri, content);

                if (respond.IsSuccessStatusCode)
                {
                    item = JsonSerializer.Deserialize<Member>(await respond.Content.ReadAsStringAsync(), _serializerOptions);

                }
            }
            catch (Exception ex)
            {

            }

            return item;
        }


        /// <summary>
        /// True only for a success status; an error status and an exception both give false.
        /// </summary>
        public async Task<bool> DeleteItemAsync(int id)
        {
            var uri = new Uri(string.Format(CONSTANT.RestUrlWithId, _dataModelType, id));

            try
            {
                var response = await _client.DeleteAsync(uri);
                if (response.IsSuccessStatusCode)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {

            }

            return false;
        }

        // Get a instance of <NotificationMessage> by sending data one line, one time, and waiting for one return
        public async Task<NotificationMessage> SendPushNotificationAsync(T item, Dictionary<string, string> queryString)
        {
            var uri = new Uri(string.Format(CONSTANT.RestUrl, _dataModelType));
            JObject jo = JObject.FromObject(item);
            try
            {

                // A copy, so the caller's dictionary is left as it was and can be sent again.
                queryString = queryString == null ? new Dictionary<string, string>() : new Dictionary<string, string>(queryString);
                // The indexer overwrites any caller value for these two keys, where Add would
                // throw on a duplicate.
                queryString["ZUMO-API-VERSION"] = "2.0.0";
                queryString["AppVer"] = App.VersionString;

                // The request's address is absolute, so the client's BaseAddress is not set: it
                // cannot change once this client has sent any request.

                HttpResponseMessage response = null;
                // Appends the pairs URL-encoded, for example ?ZUMO-API-VERSION=2.0.0&AppVer=…,
                // using & instead if the template already has a query.
                string uriNotification = QueryHelpers.AddQueryString(uri.AbsoluteUri, queryString);
                var request = new HttpRequestMessage(HttpMethod.Post, uriNotification);
                request.Headers.Add("Accept", "application/json");
                // Serialized with Newtonsoft rather than _serializerOptions, so property names
                // keep their C# casing.
                request.Content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(item), Encoding.UTF8, "application/json");
                
                response = await _client.SendAsync(request);

                // The status code is not inspected. An error body is parsed like any other, and a
                // parse exception falls to the catch, which returns null.
                if (response?.Content == null)
                {
                    return null;
                }

                return Newtonsoft.Json.JsonConvert.DeserializeObject<NotificationMessage>(response.Content.ReadAsStringAsync().Result);
            }
            catch (Exception ex)
            {

            }

            return null;
        }

        /// <summary>
        /// The flag separates a failed call from a successful one that found nothing. An empty JSON
        /// array gives (default, true); an error status or exception gives (default, false).
        /// </summary>
        public async Task<(T item, bool result)> GetDataItemAsync(string cat, int id)
        {
            var items = await GetDataItemsAsync(cat, id);
            if (items == null)
                return (default(T), false);
            if (items.Count >= 1)
                return (items[0], true);            
            return (default(T), true);
        }

        public async Task<T> GetDataItemByIdAsync(string cat, int id)
        {
            var items = await GetDataItemsAsync(cat, id);
            if (items == null)
                return default(T);
            if (items.Count >= 1)
                return items[0];
            return default(T);
        }

        /// <summary>
        /// Unlike the other list readers, an empty body is passed to the deserializer. That throws,
        /// so the catch returns null.
        /// </summary>
        public async Task<List<T>> GetDataItemsAsync(string cat, int id)
        {
            
            var uri = new Uri(string.Format(CONSTANT.RestUrlWithCategoryAndId, _dataModelType, cat, id));
            List<T> items = null;
            try
            {
                var response = await _client.GetAsync(uri);
                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    items = JsonSerializer.Deserialize<List<T>>(content, _serializerOptions);
                }
            }
            catch (Exception ex)
            {

            }

            return items;
        }

        /// <summary>
        /// Sends the command to the fixed ApiCommand resource regardless of T.
        /// </summary>
        public async Task<ApiCommand> RunCustomCommandAsync(ApiCommand item)
        {
            var uri = new Uri(string.Format(CONSTANT.RestUrl, "ApiCommand"));
            string jsonStr = JsonSerializer.Serialize<ApiCommand>(item, _serializerOptions);
            var content = new StringContent(jsonStr, Encoding.UTF8, "application/json");

            // Set to false here, so the query-string branch below is the one that runs.
            bool postRequest = false;

            try
            {
                
                HttpResponseMessage response = null;
                if (postRequest)
                {
                    response = await _client.PostAsync(uri, content);
                }
                else
                {
                    // Add is enough because the dictionary is new and holds no keys yet.
                    var queryString = new Dictionary<string, string>();
                    queryString.Add("ZUMO-API-VERSION", "2.0.0");
                    queryString.Add("AppVer", App.VersionString);

                    string uriNotification = QueryHelpers.AddQueryString(uri.AbsoluteUri, queryString);
                    var request = new HttpRequestMessage(HttpMethod.Post, uriNotification);
                    request.Headers.Add("Accept", "application/json");
                    request.Content = new StringContent(jsonStr, Encoding.UTF8, "application/json");

                    response = await _client.SendAsync(request);
                }

                if (response?.Content == null) { 
                    return null;
                }

                // Error replies are parsed too. The Version and StatusCode copied below let
                // callers see the HTTP outcome alongside the command's own fields.
                var jo = Newtonsoft.Json.JsonConvert.DeserializeObject<JObject>(response.Content.ReadAsStringAsync().Result);
                var apiCommand = jo.ToObject<ApiCommand>();

                apiCommand.ResponseVersion = response.Version;
                apiCommand.StatusCode = response.StatusCode;

                return apiCommand;
            }
            catch (Exception ex)
            {

            }

            return null;
        }
        
    }
}
