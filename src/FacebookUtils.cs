/*
 * Connects the Facebook SDK with Parse. It logs the player in, or links Facebook to an existing
 * Parse user, reads the player's own name, and loads friends' Parse records so that their reached
 * stage and position can be compared. Results reach callers only through callbacks, which the
 * asynchronous SDK and Parse calls invoke later. Static fields keep state between calls:
 * reloadFacebookFriendsScores first fills facebookUsers through getFacebookFriendList, then fills
 * friendUsers from a Parse query. getStrongerFriends and userNameForId return null or an empty
 * string until that has happened. In the editor, Graph queries carry the access token held by
 * ParseFacebookUtils as a query parameter.
 */
using UnityEngine;
using System.Collections;
using Parse;
using Facebook.Unity;
using System.Linq;
using System;
using System.Collections.Generic;

public class FacebookUtils {
	
    /// <summary>
    /// Parse users whose facebookId matched a friend id. It stays null until the first successful
    /// reload and is replaced as a whole on each later success.
    /// </summary>
    public static List<RemoteUser> friendUsers;

    /// <summary>
    /// Friend list from the last /me/friends response. getFacebookFriendList writes it, and
    /// userNameForId and checkFacebookUsersIsEmpty read it.
    /// </summary>
    private static List<FacebookUser> facebookUsers;
    /// <summary>
    /// True both when the friend list was never fetched and when it came back with no friends.
    /// </summary>
    public static bool checkFacebookUsersIsEmpty() {
        if (facebookUsers == null) {
            return true;
        }

        if (facebookUsers.Count == 0) {
            return true;
        }

        return false;
    }


    /// <summary>
    /// Caches the name from the first successful /me call. An error leaves it null, so the next
    /// call asks again.
    /// </summary>
    static string myName;
    public static void getMyName(Action<string> callback)
    {
        // 取得済み
        if (myName != null) {
            callback(myName);
            return;
        }

        string query = "/me";
        if (Application.isEditor) {
            query = "/me?access_token=" + ParseFacebookUtils.AccessToken;
        }
        FB.API(query, Facebook.Unity.HttpMethod.GET, (result) => {
            // A failed request may carry no JSON; the caller takes null as no name.
            if (result.Error != null) {
                callback(null);
                return;
            }
            // JsonUtility fills FacebookUser fields from JSON keys of the same names, here id and
            // name.
            FacebookUser fbuser = JsonUtility.FromJson<FacebookUser>(result.RawResult);
            myName = fbuser.name;
            callback(myName);
        });
    }

    /// <summary>
    /// FacebookSDKの初期化を待って Facebook 友だちのスコアを再取得します
    /// </summary> 
    public static IEnumerator reloadFacebookFriendsScoresCoroutine() {
        // WaitUntil checks the condition once per frame. The reload then runs without a callback,
        // so its outcome is seen only through friendUsers and the log.
        yield return new WaitUntil(() => FB.IsInitialized);
        reloadFacebookFriendsScores();
    }



    /// <summary>
    /// Keeps friends on the same stage whose reachedPosition is strictly greater. For example, at
    /// stage 3 position 10, a friend at stage 3 position 12 is included, while one at position 10
    /// or at stage 4 is not. Before the first successful reload it returns null, not an empty
    /// array.
    /// </summary>
    public static RemoteUser[] getStrongerFriends(int myReachedStageId, int myReachedPosition) {
        if (friendUsers == null) {
            Debug.LogWarning("まだFB友達が読み込まれていません");
            return null;
        }
        return friendUsers.Where(user => {
            if (user.reachedStage != myReachedStageId) {
                return false;
            }
            if (user.reachedPosition > myReachedPosition) {
                return true;
            }
            return false;
        }).ToArray();
    }

    /// <summary>
    /// The preconditions are checked in this order: network, SDK initialized, Parse user, access
    /// token. The first one that fails reports false through the optional callback and stops the
    /// reload.
    /// </summary>
    public static void reloadFacebookFriendsScores(Action<bool> callback = null) {
        if (Application.internetReachability == NetworkReachability.NotReachable) {
            Debug.LogWarning("圏外なので、Facebook 友達のスコアのリロードはしません。");
            if (callback != null) {
                callback(false);
            }
            return;
        }
        if (!FB.IsInitialized) {
            Debug.LogWarning("まだFB.Initが完了していないため、Facebook 友達のスコアのリロードはしません。");
            if (callback != null) {
                callback(false);
            }
            return;
        }
        if (ParseUser.CurrentUser == null) {
            Debug.LogWarning("Parseにログインしていないため、Facebook 友達のスコアのリロードはしません。");
            if (callback != null) {
                callback(false);
            }
            return;
        }
        if (ParseFacebookUtils.AccessToken == null) {
            if (callback != null) {
                callback(false);
            }
            return;
        }

        Debug.Log("Facebook友達のスコアのロードを開始します");
        getFacebookFriendList(fbFriends => {
            // An error response has no friend list.
            if (fbFriends == null) {
                if (callback != null) {
                    callback(false);
                }
                return;
            }
            Debug.Log("ロードしたFB友だちのIDでParseUserを検索します");
            var ids = fbFriends.Select(x => x.id).ToList();
            
            // Friends without a Parse account with a matching facebookId are simply absent from
            // the result.
            var query = new ParseQuery<RemoteUser>().WhereContainedIn("facebookId", ids);
            // OnMainThread hands the continuation back to Unity's main thread, where the static
            // list and the callback are touched.
            query.FindAsync().OnMainThread().ContinueWith(t => {
                if (t.IsFaulted) {
                    Debug.LogWarning("Facebook友達のスコアのロードに失敗しました");
                    if (callback != null) {
                        callback(false);
                    }
                    return;
                }
                // The list is replaced only on success, so a failed query leaves the previous
                // friendUsers in place.
                friendUsers = t.Result.ToList();
                Debug.Log("Facebook友達のスコアのロードが完了しました");
                if (callback != null) {
                    callback(true);
                }
            });
        });
    }

    // FacebookIDからユーザ名を取得する
    // getFacebookFriendList によって name を取得していたら対象のものを返す
    public static string userNameForId(string facebookId)
    {
        // Returns an empty string, not null, both before the friend list is loaded and when the id
        // isn't among the friends.
        if (facebookUsers == null) {
            return string.Empty;
        }
        var user = facebookUsers.FirstOrDefault(x => x.id == facebookId);
        if (user == null) {
            return string.Empty;
        }
        return user.name;
    }

    /// <summary>
    /// Facebook認証
    /// </summary>
    public static void facebookLogin(Action onConnectionStart, Action<bool, string> callback) {
        // An existing token counts as logged in: the callback gets true with no error text and no
        // new login is made.
        if (ParseFacebookUtils.AccessToken != null) {
            Debug.LogWarning("既にFBログイン済みです");
            if (callback != null) {
                callback(true, null);
            }
            return;
        }

        Debug.Log("FBログインを開始します");
        FB.LogInWithReadPermissions(new List<string> {"public_profile", "user_friends"}, result => {
            Debug.Log(result);
            // From here on, callback must be non-null, as these calls don't check it. An SDK error
            // passes its message, while a cancel passes null text, so the two can be told apart.
            if (result.Error != null) {
                callback(false, result.Error);
                return;
            }
            if (result.Cancelled) {
                Debug.Log("User cancelled login");
                callback(false, null);
                return;
            }

            Debug.Log("FB SDKのログイン完了しました。ParseでFBログインを開始します。");
            var token = AccessToken.CurrentAccessToken;
            // onConnectionStart fires after the SDK login succeeds and before the Parse login
            // starts.
            if (onConnectionStart != null) {
                onConnectionStart();
            }
            ParseFacebookUtils.LogInAsync(token.UserId, token.TokenString, token.ExpirationTime).OnMainThread().ContinueWith(t => {
                if (t.IsFaulted) {
                    Debug.LogError("ParseのFBログインに失敗しました");
                    callback(false, t.getParseErrorString());
                    return;
                }
                Debug.Log("ParseのFBログインに成功しました。");
                var parseUser = t.Result;

                // The Facebook id and the system language are written onto the Parse user. The
                // save is not awaited, so callback reports success before the save finishes.
                parseUser["facebookId"] = token.UserId;
                parseUser["locale"] = Application.systemLanguage.ToString();
                parseUser.SaveAsync();

                callback(true, null);
            });
        });
    }

    /// <summary>
    /// 今ログインしているParseUserにFacebookを繋げるためのヘルパーメソッド
    /// </summary>
    /// <param name="callback">Callback.</param>
    static void linkFacebook(Action<bool> callback) {
        // Links Facebook to the Parse user already logged in, instead of logging in through
        // Facebook. Without such a user it reports false at once.
        if (ParseUser.CurrentUser == null) {
            Debug.LogError("ParseにログインしていないのでFacebookにlinkできません");
            callback(false);
            return;
        }

        Debug.Log("FBログインを開始します");
        FB.LogInWithReadPermissions(new List<string> {"public_profile", "user_friends"}, result => {
            Debug.Log(result);
            // Only FB.IsLoggedIn decides whether to go on. The result's error and cancel fields
            // are not read.
            if (!FB.IsLoggedIn) {
                Debug.Log("User cancelled login");
                callback(false);
                return;
            }

            Debug.Log("FB SDKのログイン完了しました。ParseでFBログインを開始します。");
            var token = AccessToken.CurrentAccessToken;

            ParseFacebookUtils.LinkAsync(ParseUser.CurrentUser, token.UserId, token.TokenString, token.ExpirationTime).OnMainThread().ContinueWith(t => {
                if (t.IsFaulted) {
                    Debug.LogError("ParseのFBログインに失敗しました");
                    Debug.LogError(t.Exception);
                    callback(false);
                    return;
                }
                Debug.Log("ParseのFBログインに成功しました。");
                // The current user is cast to RemoteUser so that facebookId can be set. A friend
                // reload then starts without waiting for the save.
                var user = ParseUser.CurrentUser as RemoteUser;
                user.facebookId = token.UserId;
                user.SaveAsync();
                reloadFacebookFriendsScores();
                callback(true);
            });
        });
    }
    /// <summary>
    /// Reports null when no Parse user is logged in. Otherwise it stores the fetched list in
    /// facebookUsers before passing it on.
    /// </summary>
    static void getFacebookFriendList(Action<List<FacebookUser>> callback) {
        if (ParseUser.CurrentUser == null) {
            Debug.LogWarning("ログインしていません");
            callback(null);
            return;
        }

        string query = "/me/friends";
        if (Application.isEditor) {
            query = "/me/friends?access_token=" + ParseFacebookUtils.AccessToken;
        }

        FB.API(query, Facebook.Unity.HttpMethod.GET, (result) => {
            Debug.Log("FB友だちの取得が完了しました");
            // The response's data array becomes the friend list. FacebookFriendResult mirrors that
            // JSON shape.
            FacebookFriendResult facebookResult = JsonUtility.FromJson<FacebookFriendResult>(result.RawResult);
            facebookUsers = facebookResult.data;
            callback(facebookResult.data);
        });
    }
}



// FB友だち一覧取得用
[Serializable]
public class FacebookFriendResult {
    /// <summary>
    /// The data array of a /me/friends response.
    /// </summary>
    public List<FacebookUser> data;
}

/// <summary>
/// Serializable so that JsonUtility can fill it from Graph JSON.
/// </summary>
[Serializable]
public class FacebookUser {
    public string id;
    public string name;
    public override string ToString ()
    {
        return string.Format ("[FacebookUser] id={0} name={1}", this.id, this.name);
    }
}
