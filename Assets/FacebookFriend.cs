/// <summary>
/// A Facebook friend's id and display name, as FacebookLogin.GetFriends fills them.
/// </summary>
public class FacebookFriend
{
    public string Id;
    public string DisplayName;
}
