/*
 * Response that adds a list of UserSaveGameData entries to the shared status fields.
 */
using System.Collections.Generic;

public class GetUserSaveGamesRespond : BaseRespondData
{
    public List<UserSaveGameData> data;
}
