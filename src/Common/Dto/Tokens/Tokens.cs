/*
 * Token balance shapes. FungibleDto and TokensDto.FTokens both describe a fungible token by
 * identifier, balance and type, and FTokens adds an integer Amount. TokensDto.NFT describes an NFT
 * by collection, name, rarity, level and nonce, along with a selection flag and a list of media
 * URLs.
 */
using System;
using System.Collections.Generic;

namespace Common.Dto.Tokens
{
    public class FungibleDto
    {
        public string Identifier { get; set; }
        /// <summary>
        /// Storing the balance as a string lets it hold any size or precision without numeric
        /// overflow or rounding.
        /// </summary>
        public string Balance { get; set; }
        public string Type { get; set; }
    }

    public class TokensDto
    {
        public class FTokens
        {
            public string Identifier { get; set; }
            public string Balance { get; set; }

            public string Type { get; set; }
            public int Amount { get; set; }
        }

        public class NFT
        {
            public bool IsSelected { get; set; }

            public string Identifier { get; set; }
            public string Collection { get; set; }
            public string Name { get; set; }
            public string Rarity { get; set; }
            public int Level { get; set; }
            public int Nonce { get; set; }

            public List<Medium> Media { get; set; }
        }
        public class Medium
        {
            public string originalUrl { get; set; }
        }
    }
}
