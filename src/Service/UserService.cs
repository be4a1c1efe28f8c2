/*
 * Reads and writes local User rows keyed by email, storing passwords only through
 * SecurityEncodeDecode.Encrypt. GetCurrentUser and Save insert a row when the email is new, and
 * Save otherwise replaces the stored password. Each method opens and disposes its own
 * LocalDBContext in the shared context field. Each one logs and then rethrows any failure,
 * printing validation errors in detail.
 */
using FenleBex.Repository;
using FenleBex.Util;
using System;
using System.Data.Entity.Validation;
using System.Linq;
using System.Reflection;

namespace FenleBex.Service
{
    public class UserService : IUserService
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Reassigned by each method's using block, so it is disposed at the end of each call and
        /// not reused between calls.
        /// </summary>
        private LocalDBContext context;

        public UserService()
        {
        }

        public User GetCurrentUser()
        {
            // The session user supplies the email to look up and, for a new row, the password to
            // encrypt.
            var lResponse = LocalSession.GetCurrentUser();
            User userResponse = null;
            try
            {
                using (context = new LocalDBContext())
                {
                    userResponse = context.Users.Where(us => us.Email == lResponse.Email).FirstOrDefault();
                    // No row exists for this email yet, so one is created from the session values,
                    // with Updated left null.
                    if (userResponse == null)
                    {
                        userResponse = new User
                        {
                            Email = lResponse.Email,
                            Password = SecurityEncodeDecode.Encrypt(lResponse.Password),
                            Created = DateTime.Now,
                            Updated = null
                        };
                        context.Users.Add(userResponse);
                        context.SaveChanges();
                    }
                }                
            }
            catch (DbEntityValidationException dbEx)
            {
                // Validation failures are logged with their per-property detail before the
                // rethrow; other exceptions log only their message.
                log.Error(Utilities.PrintDbEntityValidation(dbEx));
                throw dbEx;
            }
            catch (Exception exc)
            {
                log.Error(exc.Message);
                throw exc;
            }
            return userResponse;
        }

        public User Save(string email, string password)
        {
            User user = null;
            try
            {
                using (context = new LocalDBContext())
                {
                    user = context.Users.Where(us => us.Email == email).FirstOrDefault();
                    // For an existing email only the password and Updated change, and Created is
                    // kept.
                    if (user != null)
                    {
                        user.Password = SecurityEncodeDecode.Encrypt(password);
                        user.Updated = DateTime.Now;
                        context.SaveChanges();
                    }
                    else
                    {
                        // For a new email Created is set, and Updated stays null until a later
                        // Save.
                        user = new User
                        {
                            Email = email,
                            Password = SecurityEncodeDecode.Encrypt(password),
                            Created = DateTime.Now,
                            Updated = null
                        };
                        context.Users.Add(user);
                        context.SaveChanges();
                    }
                }                
            }
            catch (DbEntityValidationException dbEx)
            {
                log.Error(Utilities.PrintDbEntityValidation(dbEx));
                throw dbEx;
            }
            catch (Exception exc)
            {
                log.Error(exc.Message);
                throw exc;
            }
            return user;
        }

        public bool UserExists(string email, string password)
        {
            bool result = false;
            try
            {
                using (context = new LocalDBContext())
                {
                    // The plain password is encrypted as Save stores it, then compared.
                    string encrypted = SecurityEncodeDecode.Encrypt(password);
                    // True only when one row matches both the email and the encrypted password; an
                    // unknown email or a different password gives false.
                    result = context.Users.Where(us => us.Email == email && us.Password == encrypted).FirstOrDefault() != null;
                }
            }
            catch (DbEntityValidationException dbEx)
            {
                log.Error(Utilities.PrintDbEntityValidation(dbEx));
                throw dbEx;
            }
            catch (Exception exc)
            {
                log.Error(exc.Message);
                throw exc;
            }
            return result;
        }
    }
}
