/*
 * Moves an account to a new e-mail address and name. TransferAccountRequest opens one data context
 * and loads the row by AccountID. It runs the shared e-mail change check on the old and new
 * addresses, and only on Success writes the new e-mail and both names in a single UPDATE. The
 * response carries the resulting code and a Success flag taken from it.
 */
using VellevanX.Core.DataAccessServices;
using VellevanX.Core.DBContext;

namespace VellevanX.Core
{
    public interface IAccountService
    {
        TransferAccountResponse TransferAccountRequest(TransferAccountRequest request);
    }

    public class TransferAccountRequest
    {
        public string AccountID { get; set; }
        public string NewEmailAddress { get; set; }
        public string NewFirstName { get; set; }
        public string NewLastName { get; set; }
        public string TempToken { get; set; }
        public string OldEmailAddress { get; set; }
    }

    public class TransferAccountResponse
    {
        public bool Success { get; set; }
        public ReturnCodes ResponseCode { get; set; }
    }

    public class AccountService : IAccountService
    {
        /// <summary>
        /// Passes the account to the new e-mail address and name, under the rule of every e-mail
        /// change (DALAccount.CheckEmailChange).
        /// </summary>
        public TransferAccountResponse TransferAccountRequest(TransferAccountRequest request)
        {
            // The starting code is the reply for an unknown AccountID; it is replaced only once
            // the row is found.
            TransferAccountResponse response = new TransferAccountResponse { ResponseCode = ReturnCodes.Account_Does_Not_Exist };

            using (VellevanXDataContext db = VellevanXDataContext.GetInstance())
            {
                Account account = db.FindAccount("id = @p0", request.AccountID);
                if (account != null)
                    response.ResponseCode = DALAccount.CheckEmailChange(db, account, request.OldEmailAddress, request.NewEmailAddress);

                // Success can only come from CheckEmailChange, which runs only for a found row, so
                // account is non-null here.
                if (response.ResponseCode == ReturnCodes.Success)
                    db.Execute("UPDATE account SET email = @p1, firstName = @p2, lastName = @p3 WHERE id = @p0",
                        account.id, request.NewEmailAddress, request.NewFirstName, request.NewLastName);
            }

            // The flag mirrors the code, so callers can test either.
            response.Success = response.ResponseCode == ReturnCodes.Success;
            return response;
        }
    }
}
