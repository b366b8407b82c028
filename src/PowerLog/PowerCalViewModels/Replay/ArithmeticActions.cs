/*
 * Seven arithmetic operations numbered 0 to 6, ranging from adding and subtracting a percentage to
 * setting a value.
 */
namespace PowerCalViewModels.Replay
{
    public enum ArithmeticActions
    {
        AddPercentage = 0,
        SubtractPercentage = 1,
        Multiply = 2,
        Divide = 3,
        Add = 4,
        Subtract = 5,
        SetValue = 6,
    }
}
