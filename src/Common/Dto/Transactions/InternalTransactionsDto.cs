/*
 * A list of internal transactions with a total count. Each transaction records an amount held as a
 * string, the user id, nonce, type, status, chain transaction hash, an optional send time, retry
 * count, queue status, and the token involved.
 */
using System;
using System.Collections.Generic;
using static Common.Dto.Transactions.InternalTransactionsDto;

namespace Common.Dto.Transactions
{
    public class InternalTransactionsDto
    {

        /// <summary>
        /// This nested type is separate from Common.Dto.Tokens.TokensDto and holds only a token id.
        /// </summary>
        public class TokensDto
        {
            public string Id { get; set; }
        }

        public int Id { get; set; }
        public DateTime CreatedAt { get; set; }
        public string Amount { get; set; }
        public string User_Id { get; set; }
        public int Nonce { get; set; }
        public string Description { get; set; }
        public int Type { get; set; }
        public string Status { get; set; }
        public string ChainTxHash { get; set; }
        /// <summary>
        /// The send time is nullable, so a transaction can exist without one.
        /// </summary>
        public DateTime? SentAt { get; set; }
        public int Retries { get; set; }
        public string QueueStatus { get; set; }
        public TokensDto Token { get; set; }
    }

    public class InternalTransactionsListDto
    {
        public List<InternalTransactionsDto> Transactions { get; set; }
        public int Count { get; set; }
    }
}
