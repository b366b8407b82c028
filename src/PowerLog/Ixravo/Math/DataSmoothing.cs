/*
 * Smooths or ramps numeric regions of a DataTable, a two-dimensional double array or a
 * one-dimensional double array, changing the caller's data in place. The public AverageSmooth and
 * LinearBlend overloads pass straight through to private workers of the same shape. Each worker
 * first puts reversed bounds in order, then works on a copy of the data and writes the result back
 * only at the end. Average smoothing runs for the requested number of cycles. In each cycle it
 * moves every cell in the range halfway toward the mean of itself and its neighbours, and it can
 * leave the range's minimum and maximum cells fixed. Linear blending turns each row or column of
 * the range into an evenly spaced ramp between its two end values.
 */
using System;
using System.Data;
using System.Linq;

//-------------------------
//  Ixravo.Math.dll
//-------------------------


namespace Ixravo.Math
{

    /// <summary>
    /// All members are static and the class keeps no fields, so calls on different data never share
    /// state.
    /// </summary>
    public class DataSmoothing
    {

        //----------------------------------------
        //  DataSmoothing.AverageSmooth()
        //----------------------------------------
        public static void AverageSmooth
        (
            DataTable   pTable, 
            int         piFromRow, 
            int         piToRow, 
            int         piFromColumn, 
            int         piToColumn, 
            int         piSmoothingCycles,
            bool        pbMaintainMinMax = false
        )
        {
            // Bounds are inclusive and may be given in either order. Cells just outside the range,
            // where the table has them, are read as neighbours but never changed. Every cell in
            // and around the range must hold a boxed double, because the worker unboxes each one
            // with a (double) cast.
            _AverageSmooth(pTable, 
                piFromRow, piToRow, 
                piFromColumn, piToColumn, 
                piSmoothingCycles,
                pbMaintainMinMax);
        }


        public static void AverageSmooth
        (
            double[,] pMatrix, 
            int piFromRow, 
            int piToRow, 
            int piFromColumn, 
            int piToColumn, 
            int piSmoothingCycles,
            bool pbMaintainMinMax = false
        )
        {
            // Has the same contract as the table overload, but for a rectangular array indexed
            // [row, column]. Here a cycle updates cells in place, so later cells see neighbours
            // that were already smoothed earlier in the same cycle.
            _AverageSmooth(pMatrix,
                piFromRow, piToRow, 
                piFromColumn, piToColumn, 
                piSmoothingCycles,
                pbMaintainMinMax);
        }


        public static void AverageSmooth
        (
            double[] pData, 
            int piFromIndex,
            int piToIndex, 
            int piSmoothingCycles,
            bool pbMaintainMinMax = false
        )
        {
            // Indices are inclusive and may be reversed. A cycle count below one returns at once
            // and leaves pData untouched.
            _AverageSmooth(pData,
                piFromIndex, piToIndex,
                piSmoothingCycles,
                pbMaintainMinMax);
        }


        //----------------------------------------
        //  DataSmoothing.LinearBlend()
        //----------------------------------------
        public static void LinearBlend
        (
            DataTable       pTable, 
            int             piFromRow, 
            int             piToRow, 
            int             piFromColumn, 
            int             piToColumn, 
            BlendDirection  pDirection
        )
        {
            // Both bounds are inclusive. Horizontal ramps each row of the range across its
            // columns, and Vertical ramps each column down its rows. The first and last cell of
            // each line keep their values.
            _LinearBlend
                (pTable, piFromRow, piToRow, piFromColumn, piToColumn, pDirection);
        }


        public static void LinearBlend
        (
            double[,]       pdMatrix, 
            int             piFromRow, 
            int             piToRow, 
            int             piFromColumn, 
            int             piToColumn, 
            BlendDirection  pDirection
        )
        {
            // The end cells of each line act as anchors, so a line of only one or two cells in the
            // blend direction is left unchanged.
            _LinearBlend
                (pdMatrix, piFromRow, piToRow, piFromColumn, piToColumn, pDirection);
        }

            
        public static void LinearBlend(double[] pData, int piFromIndex,
                int piToIndex)
        {
            // Only the cells strictly between pData[piFromIndex] and pData[piToIndex] change. For
            // example, the values 2, 0, 0, 8 over indices 0..3 become 2, 4, 6, 8.
            _LinearBlend(pData, piFromIndex, piToIndex);
        }



        /// <summary>
        /// Copies each line of the range into a reusable buffer, ramps the buffer, and writes it
        /// back into the same cells. Cells outside the range are neither read nor written.
        /// </summary>
        private static void _LinearBlend
        (
            DataTable       pTable, 
            int             piFromRow, 
            int             piToRow, 
            int             piFromColumn, 
            int             piToColumn, 
            BlendDirection  pDirection
        )
        {
            if (piFromRow > piToRow)
            {
                Swap(ref piFromRow, ref piToRow);
            }

            if (piFromColumn > piToColumn)
            {
                Swap(ref piFromColumn, ref piToColumn);
            }

            int iMax, iCount;

            if (pDirection == BlendDirection.Horizontal)
            {
                // iMax is the number of cells per line, which is the ramp length, and iCount is
                // the number of lines. For example, rows 1..3 and columns 2..5 blended
                // horizontally give 3 lines of 4 cells.
                iMax   = piToColumn - piFromColumn + 1;
                iCount = piToRow - piFromRow + 1;
            }
            else
            {
                iMax   = piToRow - piFromRow + 1;
                iCount = piToColumn - piFromColumn + 1;
            }


            // One buffer of iMax values serves every line, and each line fully overwrites it
            // before its ramp is computed.
            var values = new double[iMax];

            for (int i = 0; i < iCount; i++)
            {
                if (pDirection == BlendDirection.Horizontal)
                {
                    for (int j = 0; j < iMax; j++)
                    {
                        // The (double) cast unboxes the cell and throws if the cell holds any
                        // other type, DBNull included.
                        values[j] = (double)pTable.Rows[piFromRow + i][j + piFromColumn];
                    }

                }
                else
                {
                    for (int j = 0; j < iMax; j++)
                    {
                        values[j] = (double)pTable.Rows[j + piFromRow][piFromColumn + i];
                    }

                }

                // Only the first and last buffer entries feed the ramp, so the middle values just
                // read from the table are overwritten.
                _LinearBlend(values, iMax);

                if (pDirection == BlendDirection.Horizontal)
                {
                    for (int j = 0; j < iMax; j++)
                    {
                        pTable.Rows[piFromRow + i][j + piFromColumn] 
                            = values[j];
                    }

                }
                else
                {
                    for (int j = 0; j < iMax; j++)
                    {
                        pTable.Rows[j + piFromRow][piFromColumn + i] 
                            = values[j];
                    }                    
                }
            }

        }

        /// <summary>
        /// Works on a full copy of the matrix. Array.Copy treats both rank-2 arrays as one
        /// row-major run of pdMatrix.Length elements, so the copy and the copy-back cover every
        /// cell.
        /// </summary>
        private static void _LinearBlend
        (
            double[,]       pdMatrix, 
            int             piFromRow, 
            int             piToRow, 
            int             piFromColumn, 
            int             piToColumn, 
            BlendDirection  pDirection
        )
        {
            if (piFromRow > piToRow)
            {
                Swap(ref piFromRow, ref piToRow);
            }

            if (piFromColumn > piToColumn)
            {
                Swap(ref piFromColumn, ref piToColumn);
            }

            int iMax, iCount;

            if (pDirection == BlendDirection.Horizontal)
            {
                iMax   = piToColumn - piFromColumn + 1;
                iCount = piToRow - piFromRow + 1;
            }
            else
            {
                iMax   = piToRow - piFromRow + 1;
                iCount = piToColumn - piFromColumn + 1;
            }


            var values = new double[iMax];
            var matrix = new double[pdMatrix.GetLength(0), pdMatrix.GetLength(1)];

            Array.Copy(pdMatrix, 0, matrix, 0, pdMatrix.Length);

            for (int i = 0; i < iCount; i++)
            {
                if (pDirection == BlendDirection.Horizontal)
                {
                    for (int j = 0; j < iMax; j++)
                    {
                        values[j] = matrix[piFromRow + i, j + piFromColumn];
                    }

                }
                else
                {
                    for (int j = 0; j < iMax; j++)
                    {
                        values[j] = matrix[j + piFromRow, piFromColumn + i];
                    }
                }

                _LinearBlend(values, iMax);

                if (pDirection == BlendDirection.Horizontal)
                {
                    for (int j = 0; j < iMax; j++)
                    {
                        matrix[piFromRow + i, j + piFromColumn] 
                            = values[j];
                    }

                }
                else
                {
                    for (int j = 0; j < iMax; j++)
                    {
                        matrix[j + piFromRow, i + piFromColumn] 
                            = values[j];
                    }                    
                }
            }

            // Results reach the caller only here, so if an index throws earlier in the method,
            // pdMatrix is left as it was.
            Array.Copy(matrix, 0, pdMatrix, 0, pdMatrix.Length);
        }

        /// <summary>
        /// Indices must lie within pData. A range of one or two elements has no interior cells and
        /// comes back unchanged.
        /// </summary>
        private static void _LinearBlend(double[] pData, int piFromIndex, int piToIndex)
        {
            if ( piFromIndex > piToIndex )
            {
                Swap(ref piFromIndex, ref piToIndex);
            }

            int iCount = piToIndex - piFromIndex + 1;
            // temp holds just the range, so the ramp is anchored on pData[piFromIndex] and
            // pData[piToIndex].
            var temp   = new double[iCount];

            for ( int i = 0; i < iCount; i++ )
            {
                temp[i] = pData[i + piFromIndex];
            }

            _LinearBlend(temp, iCount);

            for ( int i = 0; i < iCount; i++ )
            {
                pData[i+piFromIndex] = temp[i];
            }
        }


        /// <summary>
        /// Each cycle visits the range row by row, left to right, and writes smoothed values
        /// straight into the working copy. A cell's average therefore includes neighbours above it
        /// and to its left that were already smoothed in the same cycle.
        /// </summary>
        private static void _AverageSmooth
        (
            double[,] pdMatrix, 
            int piFromRow, 
            int piToRow, 
            int piFromColumn, 
            int piToColumn, 
            int piSmoothingCycles,
            bool pbMaintainMinMax
        )
        {
            // The nine slots hold up to eight neighbours from the cell's 3x3 window, plus the cell
            // itself.
            var values = new double[9];

            var minValue = double.MinValue;
            var maxValue = double.MaxValue;

            if (piFromRow > piToRow)
            {
                Swap(ref piFromRow, ref piToRow);
            }

            if (piFromColumn > piToColumn)
            {
                Swap(ref piFromColumn, ref piToColumn);
            }

            int iRowCount       = piToRow - piFromRow;
            // iAboveRow and iBelowRow are the outermost rows that may be read: one row beyond the
            // range when the matrix has it, otherwise the range edge itself. For rows 0..4 of a
            // 10-row matrix they are 0 and 5, so row 0 gets no upper neighbour while row 4 reads
            // row 5.
            int iAboveRow       = piFromRow > 0 ? piFromRow - 1 : piFromRow;
            int iBelowRow       = piToRow < pdMatrix.GetLength(0) - 1
                                    ? piToRow + 1 : piToRow;

            // The counts are spans, not sizes: columns 2..4 give iColCount 2, and the loops below
            // use <= so that all three columns are covered.
            int iColCount       = piToColumn - piFromColumn;
            int iLeftCol        = piFromColumn > 0 ? piFromColumn - 1 : piFromColumn;
            int iRightCol       = piToColumn < pdMatrix.GetLength(1) - 1
                                    ? piToColumn + 1 : piToColumn;

            if (pbMaintainMinMax)
            {
                // The range's smallest and largest values are found once, before any cycle. Cells
                // holding exactly those values are then skipped in every cycle, so the extremes
                // survive smoothing.
                FindMinMax(pdMatrix, piFromRow, piToRow, piFromColumn, piToColumn,
                    out minValue, out maxValue);
            }

            var matrix  = new double[pdMatrix.GetLength(0), pdMatrix.GetLength(1)];

            Array.Copy(pdMatrix, 0, matrix, 0, pdMatrix.Length);

            for (int k = 0; k < piSmoothingCycles; k++)
            {
                for (int row = 0; row <= iRowCount; row++)
                {
                    // Only Above and Below are tracked here, because they depend on the row alone.
                    // The left and right tests below already decide whether each diagonal
                    // neighbour exists.
                    AdjacentCells        adjacentCells = 0;

                    for (int col = 0; col <= iColCount; col++)
                    {
                        int                 iCount = 0;
                        var                 dValue = matrix[piFromRow + row, piFromColumn + col];

                        if (pbMaintainMinMax)
                        {
                            if (dValue == minValue || dValue == maxValue)
                            {
                                continue;
                            }
                        }

                        // A row above is available when the cell's row lies below iAboveRow. This
                        // leaves out the matrix's top row but includes the row just above the
                        // range.
                        if (piFromRow + row > iAboveRow)
                        {
                            adjacentCells       |=  AdjacentCells.Above;
                            values[iCount++]    =   matrix[piFromRow + row - 1, 
                                                        piFromColumn + col];
                        }

                        if (piFromRow + row < iBelowRow)
                        {
                            adjacentCells       |=  AdjacentCells.Below;
                            values[iCount]      =   matrix[piFromRow + row + 1, 
                                                        piFromColumn + col];
                            iCount++;
                        }

                        if (piFromColumn + col > iLeftCol)
                        {
                            values[iCount++]    =   matrix[piFromRow + row, 
                                                        piFromColumn + col - 1];

                            if ((adjacentCells & AdjacentCells.Above) != 0)
                            {
                                values[iCount++]    =   matrix[piFromRow + row - 1, 
                                                        piFromColumn + col - 1];
                            }

                            if ((adjacentCells & AdjacentCells.Below) != 0)
                            {
                                values[iCount++]    =   matrix[piFromRow + row + 1, 
                                                        piFromColumn + col - 1];
                            }
                        }

                        if (piFromColumn + col < iRightCol)
                        {
                            values[iCount++]    =   matrix[piFromRow + row, 
                                                        piFromColumn + col + 1];

                            if ((adjacentCells & AdjacentCells.Above) != 0)
                            {
                                values[iCount++]    =   matrix[piFromRow + row - 1, 
                                                        piFromColumn + col + 1];
                            }

                            if ((adjacentCells & AdjacentCells.Below) != 0)
                            {
                                values[iCount++]    =   matrix[piFromRow + row + 1, 
                                                        piFromColumn + col + 1];
                            }
                        }

                        dValue = matrix[piFromRow + row, 
                                        piFromColumn + col];

                        // The cell itself is added last, so the mean covers the cell and whichever
                        // neighbours exist. For example, a centre of 10 among eight neighbours of
                        // 1 averages 18/9 = 2.
                        values[iCount++] = dValue;
                        var dBlended = GetAverageValue(values, iCount);

                        // Changes of 1e-6 or less are ignored, so a cell already at its local mean
                        // stays exactly as it was. Otherwise it moves halfway toward the mean, for
                        // example from 10 to 6 when the mean is 2.
                        if (System.Math.Abs(dBlended - dValue) > 1e-6)
                        {
                            matrix[piFromRow + row, piFromColumn + col] 
                                = AdjustValue(dValue, dBlended);
                        }
                    }
                }
            }

            // The caller's matrix changes only after all cycles finish.
            Array.Copy(matrix, 0, pdMatrix, 0, pdMatrix.Length);
        }


        /// <summary>
        /// Each cycle sweeps the range left to right and updates in place. Every element is
        /// averaged with its already smoothed left neighbour, itself, and its not yet smoothed
        /// right neighbour.
        /// </summary>
        private static void _AverageSmooth
        (
            double[] pData, 
            int piFromIndex, 
            int piToIndex, 
            int piSmoothingCycles,
            bool pbMaintainMinMax
        )
        {
            if (piSmoothingCycles < 1)
            {
                return;
            }

            // The three slots hold the left neighbour, the element and the right neighbour. At
            // either end of the array only two are filled.
            var values   = new double[3];

            // The skip test below runs even when pbMaintainMinMax is false. In that case these
            // values make it skip only elements exactly equal to double.MinValue or
            // double.MaxValue.
            var minValue = double.MinValue;
            var maxValue = double.MaxValue;

            if (piFromIndex > piToIndex)
            {
                Swap(ref piFromIndex, ref piToIndex);
            }

            int iCount = piToIndex - piFromIndex + 1;

            if (pbMaintainMinMax)
            {
                FindMinMax(pData, piFromIndex, piToIndex,
                    out minValue, out maxValue);
            }

            // The whole array is copied, not just the range. Neighbours just outside the range are
            // therefore read but never changed.
            var temp = new double[pData.Length];

            Array.Copy(pData, temp, pData.Length);

            for (int j = 0; j < piSmoothingCycles; j++)
            {
                int k = 0;

                for (int i = 0; i < iCount; i++)
                {
                    var dValue = temp[piFromIndex + i];

                    if (dValue == minValue || dValue == maxValue)
                    {
                        continue;
                    }

                    // The neighbour test checks the array bounds, not the range bounds, so
                    // smoothing indices 3..6 still reads elements 2 and 7.
                    if ((piFromIndex - 1 + i) >= 0)
                    {
                        values[k++] = temp[piFromIndex - 1 + i];
                    }

                    values[k++] = temp[piFromIndex + i];
                    dValue      = temp[piFromIndex + i];

                    if ((piFromIndex + 1 + i) < temp.Length)
                    {
                        values[k++] = temp[piFromIndex + 1 + i];
                    }

                    // For example, 1, 10, 1 gives a mean of 4, and the middle element becomes 7.
                    // The next element then averages against that 7.
                    var dBlendValue = GetAverageValue(values, k);

                    if (System.Math.Abs(dBlendValue - dValue) > 1e-6)
                    {
                        temp[piFromIndex + i] = AdjustValue(dValue, dBlendValue);
                    }

                    // k restarts at zero for each element, and elements skipped by continue never
                    // advance it.
                    k = 0;
                }

            }

            Array.Copy(temp, pData, pData.Length);

        }


        /// <summary>
        /// Unlike the array overloads, each cycle reads from temp, a snapshot taken at the start of
        /// the cycle, and writes into table. Every cell in one cycle is therefore averaged from the
        /// previous cycle's values only.
        /// </summary>
        private static void _AverageSmooth
        (
            DataTable pTable, 
            int piFromRow, 
            int piToRow, 
            int piFromColumn, 
            int piToColumn, 
            int piSmoothingCycles,
            bool pbMaintainMinMax
        )
        {
            var values = new double[9];

            var minValue = double.MinValue;
            var maxValue = double.MaxValue;

            if (piFromRow > piToRow)
            {
                Swap(ref piFromRow, ref piToRow);
            }

            if (piFromColumn > piToColumn)
            {
                Swap(ref piFromColumn, ref piToColumn);
            }

            int iRowCount       = piToRow - piFromRow;
            int iAboveRow       = piFromRow > 0 ? piFromRow - 1 : piFromRow;
            // Neighbour limits follow the same rule as the matrix overload, but use the table's
            // row and column counts.
            int iBelowRow       = piToRow < pTable.Rows.Count - 1
                                    ? piToRow + 1 : piToRow;

            int iColCount       = piToColumn - piFromColumn;
            int iLeftCol        = piFromColumn > 0 ? piFromColumn - 1 : piFromColumn;
            int iRightCol       = piToColumn < pTable.Columns.Count - 1
                                    ? piToColumn + 1 : piToColumn;

            if (pbMaintainMinMax)
            {
                FindMinMax(pTable, piFromRow, piToRow, piFromColumn, piToColumn,
                    out minValue, out maxValue);
            }

            // table accumulates the results and temp is the read copy for each cycle.
            // DataTable.Copy duplicates both structure and data, so pTable itself is untouched
            // until the final loop.
            var table  = pTable.Copy();
            var temp   = table.Copy();

            for (int k = 0; k < piSmoothingCycles; k++)
            {
                // Refreshing temp from table at the start of each cycle lets the next cycle see
                // all of this cycle's changes at once.
                CopyTableData(temp, table);

                for (int row = 0; row <= iRowCount; row++)
                {
                    AdjacentCells        adjacentCells = 0;

                    for (int col = 0; col <= iColCount; col++)
                    {
                        int                 iCount = 0;
                        // Every cell in and next to the range must hold a boxed double, or this
                        // unboxing cast throws.
                        double dValue 
                            = (double) temp.Rows[piFromRow + row][piFromColumn + col];

                        if (pbMaintainMinMax)
                        {
                            if (dValue == minValue || dValue == maxValue)
                            {
                                continue;
                            }
                        }

                        if (piFromRow + row > iAboveRow)
                        {
                            adjacentCells       |=  AdjacentCells.Above;
                            values[iCount++]    =   (double)temp.Rows[piFromRow + row - 1][
                                                        piFromColumn + col];
                        }

                        if (piFromRow + row < iBelowRow)
                        {
                            adjacentCells       |=  AdjacentCells.Below;
                            values[iCount]      =   (double) temp.Rows[
                                                        piFromRow + row + 1][
                                                        piFromColumn + col];
                            iCount++;
                        }

                        if (piFromColumn + col > iLeftCol)
                        {
                            values[iCount++]    =   (double) temp.Rows[
                                                        piFromRow + row][
                                                        piFromColumn + col - 1];

                            if ((adjacentCells & AdjacentCells.Above) != 0)
                            {
                                values[iCount++]    =   (double) temp.Rows[
                                                        piFromRow + row - 1][
                                                        piFromColumn + col - 1];
                            }

                            if ((adjacentCells & AdjacentCells.Below) != 0)
                            {
                                values[iCount++]    =   (double)temp.Rows[
                                                        piFromRow + row + 1][
                                                        piFromColumn + col - 1];
                            }
                        }

                        if (piFromColumn + col < iRightCol)
                        {
                            values[iCount++]    =   (double)temp.Rows[
                                                        piFromRow + row][
                                                        piFromColumn + col + 1];

                            if ((adjacentCells & AdjacentCells.Above) != 0)
                            {
                                values[iCount++]    =   (double)temp.Rows[
                                                        piFromRow + row - 1][
                                                        piFromColumn + col + 1];
                            }

                            if ((adjacentCells & AdjacentCells.Below) != 0)
                            {
                                values[iCount++]    =   (double)temp.Rows[
                                                        piFromRow + row + 1][
                                                        piFromColumn + col + 1];
                            }
                        }

                        dValue            = (double) temp.Rows[piFromRow + row][
                                                    piFromColumn + col];

                        values[iCount++]  = dValue;
                        var dBlendValue   = GetAverageValue(values, iCount);

                        if (System.Math.Abs(dBlendValue - dValue) > 1e-6)
                        {
                            table.Rows[piFromRow + row][piFromColumn + col] 
                                = AdjustValue(dValue, dBlendValue);
                        }
                    }
                }
            }

            // A cell is assigned back into pTable only when its boxed value differs. Unchanged
            // cells, which include every cell outside the range, are not written.
            if (temp != null)
            {
                for (int i = 0; i < pTable.Rows.Count; i++)
                {
                    for (int j = 0; j < pTable.Columns.Count; j++)
                    {
                        if (!table.Rows[i][j].Equals(pTable.Rows[i][j]))
                        {
                            pTable.Rows[i][j] = table.Rows[i][j];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Scans the inclusive rectangle for its smallest and largest double. Starting at
        /// double.MaxValue and double.MinValue lets the first cell replace both. After the swaps
        /// the range holds at least one cell, so both outputs come from the data.
        /// </summary>
        private static void FindMinMax(DataTable pTable, int piFromRow, 
                int piToRow, int piFromColumn, int piToColumn, 
                out double pdMinValue, out double pdMaxValue)
        {
            var minValue = double.MaxValue;
            var maxValue = double.MinValue;


            if (piFromRow > piToRow)
            {
                Swap(ref piFromRow, ref piToRow);
            }

            if (piFromColumn > piToColumn)
            {
                Swap(ref piFromColumn, ref piToColumn);
            }

            for (int i = piFromRow; i <= piToRow; i++)
            {
                for (int j = piFromColumn; j <= piToColumn; j++)
                {
                    var d = (double)pTable.Rows[i][j];

                    if (minValue > d)
                    {
                        minValue = d;
                    }

                    if (maxValue < d)
                    {
                        maxValue = d;
                    }
                }
            }

            pdMinValue = minValue;
            pdMaxValue = maxValue;            
        }

        /// <summary>
        /// This generic form works on arrays indexed [row, column]. The starting extremes are read
        /// by reflection from T's public static MaxValue and MinValue fields, so T must be a type
        /// that declares them, such as double or int.
        /// </summary>
        private static void FindMinMax<T>(T[,] pMatirix, int piFromRow, 
            int piToRow, int piFromColumn, int piToColumn, 
            out T pMinValue, out T pMaxValue) 
            where T : struct, IComparable<T>
        {
            var minValue = ReadStaticField<T>("MaxValue");
            var maxValue = ReadStaticField<T>("MinValue");


            if (piFromRow > piToRow)
            {
                Swap(ref piFromRow, ref piToRow);
            }

            if (piFromColumn > piToColumn)
            {
                Swap(ref piFromColumn, ref piToColumn);
            }

            for (int i = piFromRow; i <= piToRow; i++)
            {
                for (int j = piFromColumn; j <= piToColumn; j++)
                {
                    var d = pMatirix[i,j];

                    if (minValue.CompareTo(d) > 0)
                    {
                        minValue = d;
                    }

                    if (maxValue.CompareTo(d) < 0)
                    {
                        maxValue = d;
                    }
                }
            }

            pMinValue = minValue;
            pMaxValue = maxValue;            
        }

        /// <summary>
        /// Runs the same scan over the inclusive span pData[piFromIndex..piToIndex].
        /// </summary>
        private static void FindMinMax<T>(T[] pData, int piFromIndex, int piToIndex,
           out T pMinValue, out T pMaxValue)
           where T : struct, IComparable<T>
        {
            var minValue = ReadStaticField<T>("MaxValue");
            var maxValue = ReadStaticField<T>("MinValue");


            if (piFromIndex > piToIndex)
            {
                Swap(ref piFromIndex, ref piToIndex);
            }


            for (int i = piFromIndex; i <= piToIndex; i++)
            {
                var d = pData[i];

                if (minValue.CompareTo(d) > 0)
                {
                    minValue = d;
                }

                if (maxValue.CompareTo(d) < 0)
                {
                    maxValue = d;
                }
            }

            pMinValue = minValue;
            pMaxValue = maxValue;
        }

        /// <summary>
        /// Copies each source row's values into the destination row at the same index. The
        /// destination needs at least as many rows and columns, or the index or the ItemArray
        /// assignment throws.
        /// </summary>
        private static void CopyTableData(DataTable pDest, DataTable pSource)
        {
            int rowCount    = pSource.Rows.Count;
            int colCount    = pSource.Columns.Count;

            for (int row = 0; row < rowCount; row++)
            {
                pDest.Rows[row].ItemArray 
                    = pSource.Rows[row].ItemArray;
            }
        }

        /// <summary>
        /// Looks up a public static field of T by name and returns its value; constants such as
        /// double.MaxValue are found this way. A type without the field gives a null lookup, which
        /// becomes an InvalidOperationException.
        /// </summary>
        private static T ReadStaticField<T>(string psName)
        {
            var fieldInfo = typeof(T).GetField(psName, 
                System.Reflection.BindingFlags.Public | 
                System.Reflection.BindingFlags.Static);

            if (fieldInfo == null)
            {
                throw new InvalidOperationException(
                    $"Invalid type argument for Math: {typeof(T).Name}"
                );
            }

            return (T) fieldInfo.GetValue(null);
        }

        /// <summary>
        /// Returns the point halfway between pdValue and pdAverage. dDelta is half their gap, and
        /// stepping by it from either side lands on the midpoint, so 10 and 4 give 7, and 1 and 5
        /// give 3.
        /// </summary>
        private static double AdjustValue(double pdValue, double pdAverage)
        {
            var dDelta = System.Math.Abs(pdValue - pdAverage) / 2;

            if (pdValue > pdAverage)
            {
                if ((pdValue - dDelta) > pdAverage)
                {
                    pdValue -= dDelta;
                }
                else
                {
                    pdValue -= (pdValue - pdAverage) / 2;
                }
            }
            else
            {
                if ((pdValue + dDelta) < pdAverage)
                {
                    pdValue += dDelta;
                }
                else
                {
                    pdValue += (pdAverage - pdValue) / 2;
                }
            }

            return pdValue;
        }

        /// <summary>
        /// Moves pdValue toward pdMedian by the fixed pdOffset, unless that step would reach or
        /// cross pdMedian; then it moves halfway instead. With a median of 6, the value 10 becomes
        /// 7 for an offset of 3 but 8 for an offset of 5.
        /// </summary>
        private static double AdjustValue(double pdValue, double pdMedian, double pdOffset)
        {
            if (pdValue > pdMedian)
            {
                if ((pdValue - pdOffset) > pdMedian)
                {
                    pdValue -= pdOffset;
                }
                else
                {
                    pdValue -= (pdValue - pdMedian) / 2;
                }
            }
            else
            {
                if ((pdValue + pdOffset) < pdMedian)
                {
                    pdValue += pdOffset;
                }
                else
                {
                    pdValue += (pdMedian - pdValue) / 2;
                }
            }

            return pdValue;
        }

        /// <summary>
        /// Every worker uses this helper to put reversed bounds into ascending order.
        /// </summary>
        public static void Swap<T>(ref T lhs, ref T rhs)
        {
            var temp = lhs;
            lhs = rhs;
            rhs = temp;
        }



        //----------------------------------------
        //  DataSmoothing.GetMedianValue()
        //----------------------------------------
        private static double GetMedianValue(double[] pValues, int piSize)
        {
            // Returns the midpoint between the smallest and largest of the first piSize values,
            // not the middle element, so 2, 9, 4 gives 5.5. The NaN result covers only an empty
            // array, and piSize must not exceed the array length.
            if (pValues.Count() == 0) 
            {
                return double.NaN;
            }

            double dMin = double.MaxValue;
            double dMax = double.MinValue;

            for (int i = 0; i < piSize; i++)
            {
                if (pValues[i] > dMax)
                {
                    dMax = pValues[i];
                }

                if (pValues[i] < dMin)
                {
                     dMin = pValues[i];
                }
            }

            return ((dMax - dMin) / 2) + dMin;  
        }



        //----------------------------------------
        //  DataSmoothing.GetAverageValue()
        //----------------------------------------
        private static double GetAverageValue(double[] pValues, int piSize)
        {
            // Returns the arithmetic mean of the first piSize entries. Only those entries are
            // summed, so leftover values in later slots of the reused buffers do not count. When
            // piSize is zero, the 0/0 division yields NaN.
            if (pValues.Count() == 0) 
            {
                return double.NaN;
            }

            double dValue = 0;

            for (int i = 0; i < piSize; i++)
            {
                dValue += pValues[i];
            }

            return dValue / piSize;
        }


        //----------------------------------------
        //  DataSmoothing.GetMedianOffsetValue()
        //----------------------------------------
        private static double GetMedianOffsetValue(double pdMedian, 
                double[] pValues, int piSize)
        {
            // Returns the mean absolute distance of the first piSize values from pdMedian. For
            // example, 2, 9, 4 around 5.5 gives (3.5 + 3.5 + 1.5) / 3, about 2.83.
            if (pValues.Count() == 0) 
            {
                return double.NaN;
            }

            double dValue = 0;

            for (int i = 0; i < piSize; i++)
            {
                dValue += System.Math.Abs(pValues[i] - pdMedian);            }

            dValue /= piSize;

            return dValue;
        }


        /// <summary>
        /// Rewrites entries 1..piSize-2 as an even ramp between the first and last entries, which
        /// keep their values. With ends 2 and 8 over four slots the step is 6/3 = 2, giving 2, 4,
        /// 6, 8; equal ends fill the interior with that value. Each entry adds the step to the one
        /// before it, so rounding can build up along long ramps.
        /// </summary>
        private static void _LinearBlend(double[] pValues, int piSize)
        {
            double dLastValue   = pValues[piSize - 1];
            double dFirstValue  = pValues[0];

            if (piSize < 2)
            {
                return;
            }

            if (dLastValue == dFirstValue)
            {
                for (int i = 1; i < (piSize - 1); i++)
                {
                    pValues[i] = dLastValue;
                }
            }
            else
            {
                double dIncrement = (dLastValue - dFirstValue) / (piSize - 1);

                for (int i = 1; i < (piSize - 1); i++)
                {
                    pValues[i] = pValues[i-1] + dIncrement;
                }
            }

        }

        /// <summary>
        /// These are bit flags for a cell's neighbours. The combined members are ORs of single
        /// bits, for example AboveLeft = Above | Left = 0x1 | 0x2 and All = 0x1 | 0x2 | 0x4 | 0x8.
        /// </summary>
        [Flags]
        internal enum AdjacentCells : Int16
        {
            None = 0,
            Above = 0x0001,
            Left = 0x0002,
            Right = 0x0004,
            Below = 0x0008,
            AboveLeft = 0x0003,
            AboveRight = 0x0005,
            BelowLeft = 0x000A,
            BelowRight = 0x000C,
            All = 0x000F
        }


        /// <summary>
        /// Chooses whether LinearBlend ramps along rows (Horizontal) or down columns (Vertical).
        /// </summary>
        public enum BlendDirection
        {
            Horizontal,
            Vertical
        }

    } // class DataSmoothing

} // namespace Ixravo.Math
