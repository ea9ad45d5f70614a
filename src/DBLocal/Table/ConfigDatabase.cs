/*
 * Plain data classes for a login session, active users, stored credentials and alert viewer
 * settings. The username and fullName setters derive a two-letter initials string and store it in
 * another property. The two credential classes are SQLite tables: the first is keyed by name, the
 * second by uuid.
 */
using System.Text.RegularExpressions;

namespace Monitor_Mobile.DBLocal.Table;

public class dGetLoginConfig
{
    public string uuidUser { get; set; }
    public bool success { get; set; }
    public string avatar { get; set; }
    public string nameLanguage { get; set; }
    public string nameModule { get; set; }
    public string nameNode { get; set; }
    public string nameRole { get; set; }
    public string nickNameModule { get; set; }
    public string nickNameNode { get; set; }
    public string userFullName { get; set; }
    
    private string _username; 
    /// <summary>
    /// Setting a name also sets avatarImage. A single word gives its first two characters ("Bo"
    /// gives "Bo"), and a one-character word is doubled ("X" gives "XX"). Null or empty input
    /// returns early and leaves avatarImage unchanged. A whitespace-only name trims to "", which
    /// splits into one empty part, so avatarImage is also left unchanged.
    /// </summary>
    public string username { 
        get => _username; 
        set
        {
            _username = value;
            if(string.IsNullOrEmpty(_username)){
                return;
            }
            string [] usernameParts = Regex.Split(_username.Trim(), @"\s+");
            if(usernameParts.Count() == 1){
                char[] nameUser = usernameParts[0].ToCharArray();
                if(nameUser.Count() == 1){
                    avatarImage = $"{nameUser[0]}{nameUser[0]}";
                }else if(nameUser.Count() >= 2){
                    avatarImage = $"{nameUser[0]}{nameUser[1]}"; 
                }
            }else if(usernameParts.Count() >= 2){
                char[] nameUser = usernameParts[0].ToCharArray();
                char[] lastnameUser = usernameParts[1].ToCharArray();
                avatarImage =  $"{nameUser[0]}{lastnameUser[0]}";
            }
        }
    }

    public string uuidBridge { get; set; }
    public string uuidLanguage { get; set; }
    public string uuidModule { get; set; }
    public string uuidNode { get; set; }
    public string uuidRole { get; set; }
    public string publicKey { get; set; }
    public string ValueServer { get; set; }
    public string uuidToken { get; set; }
    // ? VARIABLES ÚNICAMENTE PARA LAYOUT
    public string avatarImage { get; set; }
}

public class ListUserActive
{
    public string uuidUser { get; set; }
    public string username { get; set; }
    public string avatar { get; set; }
    
    private string _fullName; 
    /// <summary>
    /// Uses the same initials rule as username, but writes to avatar. Unlike username, null or
    /// empty input clears avatar to an empty string. Whitespace-only input still leaves the
    /// previous value.
    /// </summary>
    public string fullName { 
        get => _fullName; 
        set
        {
            _fullName = value;
            if(string.IsNullOrEmpty(_fullName)){
                avatar = string.Empty;
                return;
            }
            // Reads through the getter, which returns the _fullName value just assigned.
            string [] nameParts = Regex.Split(fullName.Trim(), @"\s+");
            if(nameParts.Count() == 1){
                char[] nameUser = nameParts[0].ToCharArray();
                if(nameUser.Count() == 1){
                    avatar = $"{nameUser[0]}{nameUser[0]}";
                }else if(nameUser.Count() >= 2){
                    avatar = $"{nameUser[0]}{nameUser[1]}"; 
                }
            }else if(nameParts.Count() >= 2){
                char[] nameUser = nameParts[0].ToCharArray();
                char[] lastnameUser = nameParts[1].ToCharArray();
                avatar =  $"{nameUser[0]}{lastnameUser[0]}";
            }
        }
    }
    public string ValueServer { get; set; }    
    public string nameModule { get; set; }    
}

public class userCredentialTable
{
    /// <summary>
    /// With name as the primary key, the table holds at most one row per name.
    /// </summary>
    [SQLite.PrimaryKey]
    public string name { get; set; }
    public string password {get; set;}
    public bool accesBiometric {get;set;}
}

public class userCredentialTable_V2
{
    /// <summary>
    /// Keyed by uuid instead of name, so two rows may share the same name.
    /// </summary>
    [SQLite.PrimaryKey]
    public string uuid { get; set; }
    public string name { get; set; }
    public string password {get; set;}
    public bool accesBiometric {get;set;}
}

/// <summary>
/// Every field is a nullable string, so a row can be stored with any of them left empty.
/// </summary>
public class viewerAlertConfig_table {
    public string? uuidStructureViewerAlert { get; set; }
    public string? nameStructureViewerAlert { get; set; }
    
    public string? uuidEvent { get; set; }
    public string? nameEvent { get; set; }
    
    public string? keyFilter { get; set; }
    public string? keyFilterValue { get; set; }
    public string? keyFilterName { get; set; }
    public string? keyFilterDescription { get; set; }
    public string? signalStatus { get; set; }
    
    public string? dateParams { get; set; }
    public string? uuidUser { get; set; }
    
};
