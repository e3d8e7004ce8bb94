/*
 * Plain holder for a user's GUID string, numeric id and name.
 */
namespace CvEntitiesMsg {
    public class UserEntity {
        public string userGUID;
        public int userId;
        public string userName;
    }
}
