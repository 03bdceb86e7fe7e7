/*
 * One audit entry for a manual change. It records the transaction and its description, the issuing
 * and receiving accounts with their nicknames, the affected NFT, the changed data with its
 * EnumCrudState, a character-change flag and a weapon id.
 */
using System;

namespace Common.Dto.ControPanel.ManualAudit
{

    public class ManualAuditDto
    {
        public long TransactionId { get; set; }
        public string Description { get; set; }

        public DateTime DateCreated { get; set; }

        public string IssuerAccountId { get; set; }

        public string IssuerNickname { get; set; }

        public string RecipientAccountId { get; set; }

        public string RecipientNickname { get; set; }

        public string ChangedNft { get; set; }

        public EnumCrudState CrudState { get; set; }

        public string ChangedData { get; set; }

        public bool IsCharacterChange { get; set; }

        public long WeaponId { get; set; }
    }

}
