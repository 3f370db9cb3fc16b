/*
 * Data record for one friend: an id, a name and an app-installed flag. The extra dictionary stays
 * null until something assigns it.
 */
using System.Collections.Generic;

public class FacebookFriendInfo {

    public string id, name;
    public bool appInstalled;

    public Dictionary<string, string> other;

    public FacebookFriendInfo (string id, string name, bool appInstalled) {
        this.id = id;
        this.name = name;
        this.appInstalled = appInstalled;
    }
}
