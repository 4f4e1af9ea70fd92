/*
 * Maps the external_access_token table. It holds only its 36-character token key.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zalrator.Domain.Entities
{
    [Table("external_access_token")]
    public class ExternalAccessToken
    {
        [Key, StringLength(36)]
        public string TokenUid { get; set; } = null!;
    }
}
