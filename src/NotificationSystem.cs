/*
 * Queues unlock and achievement notifications and turns them into localized text and icon data.
 * NotificationInfo carries a type plus a payload whose meaning depends on that type, and its
 * static helpers map it to message text, short icon text, an icon sprite name and a background
 * color. NotificationSystem is a lazily created singleton that survives scene loads;
 * PushNotification adds a notification to a screen queue, an icon queue, or both, according to its
 * flags. Callers take screen notifications in first-in, first-out order, while Update hands icon
 * notifications one at a time to a UINotificationIcon in the scene, checking at most once per
 * second.
 */
using UnityEngine;
using System.Collections.Generic;

public struct NotificationInfo
{
    /// <summary>
    /// Fills the localized format string for the type: {0} is the car class name, the one-based
    /// episode number, the skin name or the track name, and for skins {1} is the vehicle.
    /// Achievements show their title and description on two lines, or empty text when none is
    /// attached. Any other type, including Invalid from an empty pop, logs a warning and returns
    /// empty text.
    /// </summary>
    static public string ComposeNotificationText(NotificationInfo info)
    {
        Localization loc = Localization.instance;
        string preformatted;
        string formatted;

        switch (info.type)
        {
        case NotificationType.CarClassUnlocked:
            {
                VehicleClass classType = (VehicleClass)info.intInfo;
                string strClass = classType.ToString();
                preformatted = loc.Get("New_Car_Class_Unlocked_Text");
                formatted = string.Format(preformatted, strClass);
            }
            break;

        case NotificationType.EpisodeUnlocked:
            {
                // intInfo holds a zero-based episode index, so index 0 is shown as episode 1.
                int episodeNum = info.intInfo + 1;
                preformatted = loc.Get("New_Episode_Unlocked_Text");
                formatted = string.Format(preformatted, episodeNum);
            }
            break;

        case NotificationType.SkinUnlocked:
            {
                string skinName = info.stringInfo;
                string car = info.altStringInfo;
                preformatted = loc.Get("Skin_Unlocked_Text");
                formatted = string.Format(preformatted, skinName, car);
            }
            break;

        case NotificationType.TrackUnlocked:
            {
                string trackName = info.stringInfo;
                preformatted = loc.Get("Track_Unlocked_Text");
                formatted = string.Format(preformatted, trackName);
            }
            break;

        case NotificationType.AchievementUnlocked:
            {
                formatted = string.Empty;
                if (info.achievement != null)
                {
                    string title = info.achievement.LocalizedName;
                    string desc  = info.achievement.LocalizedDesc;
                    formatted = title + "\n" + desc;
                }
            }
            break;

        default:
            Debug.LogWarning("Unknown notification type!: " + info.type);
            formatted = string.Empty;
            break;
        }

        return formatted;
    }

    /// <summary>
    /// Same mapping as ComposeNotificationText, but with the shorter icon text keys.
    /// </summary>
    static public string ComposeNotificationIconText(NotificationInfo info)
    {
        Localization loc = Localization.instance;
        string preformatted;
        string formatted;

        switch (info.type)
        {
        case NotificationType.CarClassUnlocked:
            {
                VehicleClass classType = (VehicleClass)info.intInfo;
                string strClass = classType.ToString();
                preformatted = loc.Get("New_Car_Class_Unlocked_Icon_Text");
                formatted = string.Format(preformatted, strClass);
            }
            break;

        case NotificationType.EpisodeUnlocked:
            {
                int episodeNum = info.intInfo + 1;
                preformatted = loc.Get("New_Episode_Unlocked_Icon_Text");
                formatted = string.Format(preformatted, episodeNum);
            }
            break;
        
        case NotificationType.SkinUnlocked:
            {
                string skinName = info.stringInfo;
                string car = info.altStringInfo;
                preformatted = loc.Get("Skin_Unlocked_Icon_Text");
                formatted = string.Format(preformatted, skinName, car);
            }
            break;

        case NotificationType.TrackUnlocked:
            {
                string trackName = info.stringInfo;
                preformatted = loc.Get("Track_Unlocked_Icon_Text");
                formatted = string.Format(preformatted, trackName);
            }
            break;

        case NotificationType.AchievementUnlocked:
            {
                formatted = string.Empty;
                if (info.achievement != null)
                {
                    string title = info.achievement.LocalizedName;
                    string desc  = info.achievement.LocalizedDesc;
                    formatted = title + "\n" + desc;
                }
            }
            break;

        default:
            Debug.LogWarning("Unknown notification type!: " + info.type);
            formatted = string.Empty;
            break;
        }

        return formatted;
    }
    
    /// <summary>
    /// The switch has only a default case, so every type gets the same background color.
    /// </summary>
    static public Color GetNotificationIconBackgroundColor(NotificationInfo info)
    {
        Color backgroundCol;
        switch (info.type)
        {
            default:
                backgroundCol = new Color(0.3f, 0.51f, 0.51f,1.0f);
                break;
        }
        return backgroundCol;
    }

    /// <summary>
    /// Maps the type to the sprite name shown on the icon; unknown types log a warning and return
    /// an empty name.
    /// </summary>
    static public string GetNotificationIconImage(NotificationInfo info)
    {
        string imageName;
        switch (info.type)
        {
        case NotificationType.CarClassUnlocked:
            imageName = "CarClassUnlockedIcon";
            break;
        case NotificationType.EpisodeUnlocked:
            imageName = "EpisodeUnlockedIcon";
            break;
        case NotificationType.SkinUnlocked:
            imageName = "SkinUnlockedIcon";
            break;
        case NotificationType.TrackUnlocked:
            imageName = "TrackUnlockedIcon";
            break;
        case NotificationType.AchievementUnlocked:
            imageName = "CarClassUnlockedIcon";
            break;
        default:
            Debug.LogWarning("Unknown notification type!: " + info.type);
            imageName = string.Empty;
            break;
        }
        return imageName;
    }

    /// <summary>
    /// Selects which payload fields are read: intInfo for car classes and episodes, stringInfo for
    /// skins and tracks, altStringInfo for the skin's vehicle, and achievement for achievements.
    /// </summary>
    public NotificationType type;
    public int intInfo;
    public string stringInfo;
    public string altStringInfo;
    public BaseAchievement achievement;
    /// <summary>
    /// Routing flags read by PushNotification; with neither set, the notification is dropped.
    /// </summary>
    public bool showNotificationIcon;
    public bool showNotificationScreen;
}

public class NotificationSystem : MonoBehaviour
{
    private const float TimeToReevaluateIcons = 1f;

    /// <summary>
    /// Set by Create on the first access to Instance, or by Start of any NotificationSystem
    /// component.
    /// </summary>
    private static NotificationSystem instance;
    
    private List<NotificationInfo> pendingNotifications = new List<NotificationInfo>();
    private List<NotificationInfo> pendingNotificationIcons = new List<NotificationInfo>();

    /// <summary>
    /// Countdown to the next icon dispatch check; it keeps falling while nothing is pending, so a
    /// first icon is handled on the next frame.
    /// </summary>
    private float timer = 0f;

    static public NotificationSystem Instance
    {
        get
        {
            if (instance == null)
                Create();

            return instance;
        }
    }

    /// <summary>
    /// Puts the singleton on its own GameObject marked DontDestroyOnLoad, so the queues survive
    /// scene changes.
    /// </summary>
    static private void Create()
    {
        GameObject singleton = new GameObject("NotificationSystem");
        DontDestroyOnLoad(singleton);
        instance = singleton.AddComponent<NotificationSystem>();
    }

    public int NumPendingNotificationScreens
    {
        get { return pendingNotifications.Count; }
    }

    public bool AnyNotificationScreenPending
    {
        get { return pendingNotifications.Count > 0; }
    }

    public int NumPendingNotificationIcons
    {
        get { return pendingNotificationIcons.Count; }
    }

    public bool AnyNotificationIconPending
    {
        get { return pendingNotificationIcons.Count > 0; }
    }

    private void Start()
    {
        // Any component that starts becomes the instance, replacing whatever was stored.
        if (instance != this)
            instance = this;
    }

    private void Update()
    {
        DispatchNotificationIcons();
    }

    /// <summary>
    /// A notification with both flags set is stored in both lists as separate struct copies, and
    /// each list is consumed independently.
    /// </summary>
    public void PushNotification(NotificationInfo notification)
    {
        if (notification.showNotificationScreen)
        {
            pendingNotifications.Add(notification);
        }

        if (notification.showNotificationIcon)
        {
            pendingNotificationIcons.Add(notification);
        }
    }

    /// <summary>
    /// Removes and returns the oldest screen notification; an empty queue yields a default value of
    /// type Invalid, which callers can test instead of checking AnyNotificationScreenPending first.
    /// </summary>
    public NotificationInfo PopNotificationScreen()
    {
        NotificationInfo notification;
        if (pendingNotifications.Count > 0)
        {
            notification = pendingNotifications[0];

            pendingNotifications.RemoveAt(0);
        }
        else
        {
            notification = new NotificationInfo();
            notification.type = NotificationType.Invalid;
        }
        return notification;
    }

    /// <summary>
    /// Waits until icons are pending and the countdown has run out, then resets it to one second
    /// before searching for a UINotificationIcon. Nothing is popped when no icon widget exists or
    /// it is still active, so the notification stays queued and is retried a second later. Example:
    /// if the timer is at -5 when a push arrives, the next frame dispatches it at once.
    /// </summary>
    private void DispatchNotificationIcons()
    {
        timer -= Time.deltaTime;
        if (!AnyNotificationIconPending || timer > 0f)
            return;

        timer = TimeToReevaluateIcons;

        UINotificationIcon notificationIcon = FindObjectOfType(typeof(UINotificationIcon)) as UINotificationIcon;
        if (notificationIcon != null && !notificationIcon.IsActive)
        {
            NotificationInfo notification   = PopNotificationIcon();
            string text                     = NotificationInfo.ComposeNotificationIconText(notification);
            string imageName                = NotificationInfo.GetNotificationIconImage(notification);
            Color backgroundCol             = NotificationInfo.GetNotificationIconBackgroundColor(notification);
            notificationIcon.Activate(text, imageName, backgroundCol);
        }
    }

    /// <summary>
    /// Same first-in, first-out pop and Invalid fallback as PopNotificationScreen, but for the icon
    /// queue.
    /// </summary>
    private NotificationInfo PopNotificationIcon()
    {
        NotificationInfo notification;

        if (pendingNotificationIcons.Count > 0)
        {
            notification = pendingNotificationIcons[0];

            pendingNotificationIcons.RemoveAt(0);
        }
        else
        {
            notification = new NotificationInfo();
            notification.type = NotificationType.Invalid;
        }

        return notification;
    }

    public void PushCarClassUnlockedNotification(VehicleClass carClass)
    {
        NotificationInfo notification = new NotificationInfo();
        notification.type = NotificationType.CarClassUnlocked;
        // Both the enum value and its name are stored; the text helpers read the value from
        // intInfo.
        notification.intInfo = (int)carClass;
        notification.stringInfo = carClass.ToString();
        notification.showNotificationIcon = true;
        notification.showNotificationScreen = true;

        PushNotification(notification);
    }

    public void PushEpisodeUnlockedNotification(int episodeIndex)
    {
        NotificationInfo notification = new NotificationInfo();
        notification.type = NotificationType.EpisodeUnlocked;
        // Stored zero-based; the text helpers add one for display.
        notification.intInfo = episodeIndex;

        notification.showNotificationIcon = true;
        notification.showNotificationScreen = true;

        PushNotification(notification);
    }

    public void PushSkinUnlockedNotification(string vehicle, string skinName)
    {
        NotificationInfo notification   = new NotificationInfo();
        notification.type               = NotificationType.SkinUnlocked;
        // The skin goes in stringInfo and the vehicle in altStringInfo, matching {0} and {1} in
        // the skin text.
        notification.stringInfo         = skinName;
        notification.altStringInfo      = vehicle;

        notification.showNotificationIcon = true;
        notification.showNotificationScreen = true;

        PushNotification(notification);
    }

    public void PushTrackUnlockedNotification(string trackName)
    {
        NotificationInfo notification   = new NotificationInfo();
        notification.type               = NotificationType.TrackUnlocked;
        notification.stringInfo         = trackName;
        notification.showNotificationIcon = true;
        notification.showNotificationScreen = true;

        PushNotification(notification);
    }
}
