/*
 * Holds one entry of a query built column by column: the column and table it refers to with
 * aliases and types, up to two where conditions with texts, cell-reference flags and functions,
 * plus grouping, parenthesis grouping, position and a subselect span. All of it is public mutable
 * state, and Clone gives a field-by-field copy.
 */
using LanteNor.Providers.LantaLioSystems;
using System;

namespace LanteNor.Classes
{
    public class SimpleQueryBuilderObject
    {
        /// <summary>
        /// Each new instance gets a fresh 32-character hex GUID; Clone overwrites it with the
        /// source's id, so a clone and its source share one id.
        /// </summary>
        public string id = Guid.NewGuid().ToString("N");
        public int ColumnId;
        public string ColumnName { get; set; }
        public string ColumnAlias { get; set; }
        public string ColumnType;
        public bool IsNumericColumn;
        public int TableId;
        public string TableName { get; set; }
        public string TableAlias { get; set; }
        public string TableType;
        public string WhereType;
        public string WhereText1;
        public string WhereText2;
        public bool WhereCondition1CellRef;
        public bool WhereCondition2CellRef;
        /// <summary>
        /// Grouping, ConditionOperator and WhereConditionParenthesis start as empty strings rather
        /// than null.
        /// </summary>
        public string Grouping = "";
        public AProviderFunction Function1;
        public AProviderFunction Function2;
        public bool Broken;
        public string BrokenExpression;
        public string ConditionOperator = "";
        public bool WhereConditionIsParenthesis;
        public string WhereConditionParenthesis = "";            
        public int WhereParenthesisId;
        public string Position;
        public int SubselectStart;
        public int SubselectLength;

        /// <summary>
        /// The copy is shallow: Function1 and Function2 still point to the same AProviderFunction
        /// objects, so mutating one of them through the clone also affects the source.
        /// </summary>
        public SimpleQueryBuilderObject Clone() =>
            new SimpleQueryBuilderObject
            {
                id = id,
                ColumnId = ColumnId,
                ColumnType = ColumnType,
                ColumnName = ColumnName,
                ColumnAlias = ColumnAlias,
                IsNumericColumn = IsNumericColumn,
                TableId = TableId,
                TableType = TableType,
                TableName = TableName,
                TableAlias = TableAlias,
                WhereText1 = WhereText1,
                WhereText2 = WhereText2,
                WhereType = WhereType,
                WhereCondition1CellRef = WhereCondition1CellRef,
                WhereCondition2CellRef = WhereCondition2CellRef,
                Function1 = Function1,
                Function2 = Function2,
                Broken = Broken,
                BrokenExpression = BrokenExpression,
                ConditionOperator = ConditionOperator,
                Grouping = Grouping,
                WhereConditionIsParenthesis = WhereConditionIsParenthesis,
                WhereConditionParenthesis = WhereConditionParenthesis,
                WhereParenthesisId = WhereParenthesisId,
                Position = Position,
                SubselectStart = SubselectStart,
                SubselectLength = SubselectLength
            };
    }
}
