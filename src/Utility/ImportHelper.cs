using System.Collections;
using com.Daldezo.Entity.Exception;
using NPOI.SS.UserModel;

namespace com.Daldezo.Utility
{
    /// <summary>
    /// Reading the rows of an imported sheet.
    /// </summary>
    public static class ImportHelper
    {
        /// <summary>
        /// Moves the rows past the first count ones.
        /// </summary>
        public static void JumpRows(IEnumerator rows, int count)
        {
            for (int i = 0; i < count && rows.MoveNext(); i++)
            {
            }
        }

        /// <summary>
        /// Whether a cell of the row from column fromIndex to toIndex holds a value.
        /// </summary>
        public static bool CheckValidDataRow(IRow row, int fromIndex, int toIndex)
        {
            for (int i = fromIndex; i <= toIndex; i++)
            {
                if (!string.IsNullOrWhiteSpace(GetCellStringValue(row.GetCell(i))))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The cell's value as text, trimmed; null without a cell.
        /// </summary>
        public static string GetCellStringValue(ICell cell)
        {
            return cell == null ? null : cell.ToString().Trim();
        }

        /// <summary>
        /// Refuses the cell at the row (0-based, reported 1-based) and column (0-based) given.
        /// </summary>
        public static void ThrowCommonError(int rowIndex, int columnIndex, ICell cell)
        {
            throw new BusinessException("第{0}行第{1}列的数据{2}不正确。", (rowIndex + 1).ToString(), columnIndex.ToString(), GetCellStringValue(cell));
        }
    }
}
