/// <summary>
/// Loads legacy UserProgress data from the NoId storage. If its level list has more than one entry,
/// it converts the data to PlayerProgress and saves it under both playerProgress and
/// playerProgressQueue. It then deletes the old XML file; data with one level or fewer is left
/// untouched.
/// </summary>
public class OldFormatConverter
{
    public static void checkAndConvertOldSaveData()
    {
        // UserProgress is the old format for data.
        UserProgress oldUserProgress = new LocalStorage("NoId").LoadUserData<UserProgress>(string.Empty, true);
        if (oldUserProgress != null && oldUserProgress.UserLevelList.Count > 1)
        {
            LocalStorage storage = new LocalStorage("NoId");
            PlayerProgress userProgress = oldUserProgress.ConvertToPlayerProgress();

            storage.SaveUserData(userProgress, "playerProgress");
            storage.SaveUserData(userProgress, "playerProgressQueue");

            FileManager.DeleteUserFile("NoId/UserProgress.xml");
        }
    }
}
