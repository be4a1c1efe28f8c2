namespace FenleBex.Dto
{
    public enum AllRoles { ROLE_ADMIN, ROLE_USER, ROLE_GUEST }

    /// <summary>
    /// The view that shows a DataCardListPage.
    /// </summary>
    public enum CURRENT_VIEW { DATA_CARD_GRID, SEND_PRINT, SEND_INVITATION }
}
