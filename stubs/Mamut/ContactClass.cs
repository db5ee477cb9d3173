// Stand-in for Mamut's API: a contact, row of g_contac.
namespace Interop.GBA
{
    /// <summary>
    /// A new contact.
    /// </summary>
    public class ContactClass
    {
        gbaClass _gba;

        /// <summary>
        /// The contact id, set by save.
        /// </summary>
        public int Contid { get; private set; }

        /// <summary>
        /// The customer number.
        /// </summary>
        public int Custid { get; set; }

        /// <summary>
        /// The name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The e-mail address.
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// Starts a new contact.
        /// </summary>
        public void newinit(gbaClass gba)
        {
            _gba = gba;
        }

        /// <summary>
        /// Saves the contact.
        /// </summary>
        public int save()
        {
            Contid = _gba.Insert("INSERT INTO g_contac (custid, name, email) VALUES ($0, $1, $2)", Custid, Name, Email);
            return 1;
        }
    }
}
