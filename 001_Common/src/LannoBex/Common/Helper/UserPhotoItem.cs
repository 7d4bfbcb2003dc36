/*
 * Holds a user's identity, account name and raw picture bytes.
 */
namespace LannoBex.Common.Helper
{
    public class UserPhotoItem
    {
        public string Identity { get; set; }
        public string SamAccountName { get; set; }
        public byte[] PictureData { get; set; }
    }
}
