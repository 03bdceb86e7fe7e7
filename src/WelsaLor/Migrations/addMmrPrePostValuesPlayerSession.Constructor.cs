/*
 * Declares an explicit parameterless constructor for this Entity Framework Core migration class;
 * it does nothing.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace WelsaLor.Migrations
{
    /// <inheritdoc />
    public partial class addMmrPrePostValuesPlayerSession : Migration
    {
        /// <summary>
        /// Empty body, so construction only runs the base Migration constructor.
        /// </summary>
        public addMmrPrePostValuesPlayerSession()
        {
        }
    }
}
