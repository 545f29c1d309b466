/*
 * Routes member reads and writes through one static Instance backed by RestService<Member>. Single
 * lookups go through GetDataItemByIdAsync with either a key name or a category number.
 * GetKeyedMembersAsync turns the full member list into a dictionary keyed by hashed MemberId.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Lorveza.Com.THS.Models;
using Lorveza.Com.THS.Extensions;
namespace Lorveza.Com.THS
{
    public class DbMembers
    {
        private RestService<Member> _restService;

        public static DbMembers Instance { get; private set; } = new DbMembers(new RestService<Member>());

        private DbMembers(RestService<Member> service)
        {
            _restService = service;

        }

        public Task<List<Member>> GetMembersAsync()
        {
            return _restService.GetAllItemsAsync();
        }

        public Task<Member> GetMemberAsync(int id)
        {
            // Looks up by the "dbId" key, while GetMemberByIdAsync below uses "memberId". The two
            // methods take different ids.
            return _restService.GetDataItemByIdAsync("dbId",id);
        }

        public Task<Member> GetMemberByIdAsync(int id)
        {
            return _restService.GetDataItemByIdAsync("memberId", id);
        }

        public Task<Member> GetDuplicateMemberAsync(Member m)
        {

            return _restService.GetDuplicateMemberAsync(m);
        }

        public Task<(Member member,bool isSuccess)> GetMemberByEmailAsync(string email)
        {

            // Sends category 12 with the e-mail as the lookup value. The tuple returns a success
            // flag together with the member.
            return _restService.GetDataItemAsync(email, 12);
        }

        public async Task<Dictionary<string,Member>> GetKeyedMembersAsync()
        {
            Dictionary<string, Member> keyedMembers = new Dictionary<string, Member>();
            // Dictionary.Add throws on a repeated key, so two members whose MemberId hashes alike
            // make the whole call fail.
            foreach (var m in await GetMembersAsync())
            {
                keyedMembers.Add(m.MemberId.MD5Hash(), m);

            }

            return keyedMembers;
        }

        public Task<bool> SaveMemberAsync(Member item, bool isNewItem = false)
        {
            return _restService.SaveItemAsync(item, isNewItem);
        }

        public Task<bool> DeleteMemberAsync(Member item)
        {
            return _restService.DeleteItemAsync(item.Id);
        }

    }
}
