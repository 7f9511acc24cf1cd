using VellevanX.Core.DBContext;

namespace VellevanX.Core.Objects
{
    public class ShoppingCartItem
    {
        /// <summary>
        /// Deletes the account's cart item with the id, or with allProjectItems every item of the
        /// account in that item's project; a shoppingCartTypeID limits the delete to that type.
        /// True when a row went.
        /// </summary>
        public bool RemoveShoppingCartItemByPK(string accountID, long id, bool allProjectItems, byte? shoppingCartTypeID)
        {
            using (VellevanXDataContext db = VellevanXDataContext.GetInstance())
            {
                return db.Execute(
                    "DELETE FROM shoppingCartItem WHERE accountID = @p0"
                    + " AND (id = @p1 OR @p2 AND projectID = (SELECT projectID FROM shoppingCartItem WHERE id = @p1 AND accountID = @p0))"
                    + " AND (@p3::smallint IS NULL OR shoppingCartTypeID = @p3)",
                    accountID, id, allProjectItems, (short?)shoppingCartTypeID) > 0;
            }
        }
    }
}
