/*
 * Holds up to four optional string parameters for an account transaction. They are filled either
 * by chained constructors taking one to four arguments or by a params array, and any field left
 * unset stays null.
 */
using Common.Dto.Store;

namespace Common.Dto.Store {
    public class AccountTransactionParams {
        public AccountTransactionParams() {
        }

        public AccountTransactionParams(string param1) {
            this.param1 = param1;
        }

        public AccountTransactionParams(string param1, string param2) : this(param1) {
            this.param2 = param2;
        }

        public AccountTransactionParams(string param1, string param2, string param3) : this(param1, param2) {
            this.param3 = param3;
        }

        public AccountTransactionParams(string param1, string param2, string param3, string param4) : this(param1, param2, param3) {
            this.param4 = param4;
        }

        /// <summary>
        /// Overload resolution prefers the fixed-arity constructors, so this one runs only for five
        /// or more strings or for an explicit array. For example, five strings fill param1 to
        /// param4 and drop the fifth, while an empty array leaves all four fields null.
        /// </summary>
        public AccountTransactionParams(params string[] transParams) {
            if (transParams.Length > 0) {
                this.param1 = transParams[0];
            }

            if (transParams.Length > 1) {
                this.param2 = transParams[1];
            }

            if (transParams.Length > 2) {
                this.param3 = transParams[2];
            }
            if (transParams.Length > 3) {
                this.param4 = transParams[3];
            }
        }

        public string param1 { get; set; }
        public string param2 { get; set; }
        public string param3 { get; set; }
        public string param4 { get; set; }

    }
}
