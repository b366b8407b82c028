/*
 * Replays one arithmetic operation with a fixed coefficient. It works on the selected cells of a
 * function table or on a rectangle of a map, and the constructor chooses the operation once.
 */
using Index = UtilsStd.Index;
using Ixravo.PowerCal.ViewModels.Functions;
using Ixravo.PowerCal.ViewModels.Interfaces;
using Ixravo.PowerCal.ViewModels.Maps;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace PowerCalViewModels.Replay
{
    public class ReplayableArithmeticAction : ReplayableAction
    {
        /// <summary>
        /// '!' marks where the coefficient is placed. An Action missing from this table makes
        /// ShortDescription throw KeyNotFoundException.
        /// </summary>
        private static Dictionary<ArithmeticActions, string> Shorthand = new Dictionary<ArithmeticActions, string>
        {
            [ArithmeticActions.Add] = "+!",
            [ArithmeticActions.AddPercentage] = "+!%",
            [ArithmeticActions.Divide] = "÷!",
            [ArithmeticActions.Multiply] = "*!",
            [ArithmeticActions.SetValue] = "x=!",
            [ArithmeticActions.Subtract] = "-!",
            [ArithmeticActions.SubtractPercentage] = "-!%"
        };

        public readonly double Coefficient;
        public readonly ArithmeticActions Action;

        protected Func<double, double, double> CalculateFn;

        public override string ShortDescription
        {
            get
            {
                var coeff = Coefficient.ToString();
                var shortDescWithMask = Shorthand[Action];
                // Examples: Add with 2.5 gives "+2.5", and AddPercentage with 10 gives "+10%". The
                // number uses the current culture's ToString.
                return shortDescWithMask.Replace("!", coeff);
            }
        }

        public override string LongDescription
        {
            get
            {
                // Puts a space before each capital and drops the leading one, so "AddPercentage"
                // becomes "Add Percentage".
                var action = Regex.Replace(Action.ToString(), "([A-Z])", " $1").Substring(1);
                var coeff = Coefficient.ToString();
                if (Action == ArithmeticActions.AddPercentage || Action == ArithmeticActions.SubtractPercentage)
                {
                    // Percentages are rounded to whole numbers, so 12.6 shows as "Add Percentage
                    // (13%)".
                    coeff = string.Format("{0:F0}%", Coefficient);
                }
                return action + " (" + coeff + ")";
            }
        }

        public ReplayableArithmeticAction(ArithmeticActions actionType, double coeff, IBaseTuneItemViewModel originalReceiver, SelectionInformation selectionToCopyFrom) : base(originalReceiver, selectionToCopyFrom)
        {
            Action = actionType;
            Coefficient = coeff;
            // In CalculateFn, x is the cell's current value and y is Coefficient. For example,
            // AddPercentage with x=200 and y=10 gives 220.
            switch (Action)
            {
                case ArithmeticActions.AddPercentage:        CalculateFn = (x, y) => x + x * (y/100.0); break;
                case ArithmeticActions.SubtractPercentage:   CalculateFn = (x, y) => x - x * (y/100.0); break;
                case ArithmeticActions.Add:                  CalculateFn = (x, y) => x + y; break;
                case ArithmeticActions.Subtract:             CalculateFn = (x, y) => x - y; break;
                case ArithmeticActions.Multiply:             CalculateFn = (x, y) => x * y; break;
                case ArithmeticActions.Divide:               CalculateFn = (x, y) => x / y; break;
                case ArithmeticActions.SetValue:             CalculateFn = (_, y) => y; break;
                // Any unlisted action leaves the value unchanged.
                default:                                     CalculateFn = (x, y) => x;     break;
            }
        }

        public override void ApplyTo(IBaseTuneItemViewModel tuneItem)
        {
            if (tuneItem is MapTuneItemViewModel)
            {
                ApplyTo(tuneItem as MapTuneItemViewModel);
            } else if(tuneItem is FunctionTuneItemViewModelEx)
            {
                ApplyTo(tuneItem as FunctionTuneItemViewModelEx);
            } else
            {
                // Any other item type stops the replay with an exception instead of being ignored.
                throw new NotSupportedException("Item type " + tuneItem.GetType().Name + " not supported for replay action");
            }
        }

        protected void ApplyTo(FunctionTuneItemViewModelEx fnItem)
        {
            // If any selected cell is in the key column and that column is not double, the whole
            // action is skipped. Nothing is half-applied.
            if (RecipientCells.SelectedIndexes.Any(x => x.X == fnItem.KeysColumnIndex) && fnItem.TunableCalItem.KeyColumn.GetValueType() != typeof(double))
            {
                return;
            }
            if(RecipientCells.SelectedIndexes.Any(x => x.X == fnItem.ValuesColumnIndex) && fnItem.TunableCalItem.ValueColumn.GetValueType() != typeof(double))
            {
                return;
            }
            // All cell edits are made between StartUndoTransaction and EndUndoTransaction.
            fnItem.StartUndoTransaction();
            foreach(Index index in RecipientCells.SelectedIndexes)
            {
                // Index.Y selects the row and Index.X the column. The (double) cast on the next
                // line needs the boxed value to be a double.
                var item = (ICellValueViewModel)fnItem.FunctionValues.Rows[index.Y][index.X];
                item.TuneValue.Value = CalculateFn((double)item.TuneValue.Value, Coefficient);
            }
            fnItem.EndUndoTransaction();
        }

        protected void ApplyTo(MapTuneItemViewModel mapItem)
        {
            // Returns without changes if the selection is null or empty.
            if (RecipientCells?.SelectedIndexes?.Any() != true) { return; }
            // Only the selection rectangle is used here, not SelectedIndexes. For example, anchor
            // (2,1) with XLength 3 and YLength 2 covers rows 1–2 and columns 2–4, which is six
            // cells.
            int rowStart = RecipientCells.TopLeftAnchor.Y;
            int rowEnd = rowStart + RecipientCells.SelectionYLength - 1;
            int columnStart = RecipientCells.TopLeftAnchor.X;
            int columnEnd = columnStart + RecipientCells.SelectionXLength - 1;
            mapItem.SuppressUpdates();
            for (int i = rowStart; i <= rowEnd; i++)
            {
                for (int j = columnStart; j <= columnEnd; j++)
                {
                    var cell = (MapValueViewModel)mapItem.Values.Rows[i][j];
                    // The undo entry is recorded before assignment, while CurrentValue still holds
                    // the old value.
                    mapItem.AddUndoRedoActions(cell, cell.CurrentValue, CalculateFn(cell.CurrentValue, Coefficient));
                    cell.CurrentValue = CalculateFn(cell.CurrentValue, Coefficient);
                }
            }
            // Unsuppress pairs with SuppressUpdates above; an exception in the loop would leave
            // updates suppressed.
            mapItem.Unsuppress();
        }
    }
}
