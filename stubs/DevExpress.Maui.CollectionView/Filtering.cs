// Stand-in for DevExpress.Data.Filtering (not available here): the filter criteria that the pages give
// DXCollectionView.FilterExpression. Only StartsWith(property, constant) is built by the code; it is
// evaluated against each item by reflection, ignoring case.

namespace DevExpress.Data.Filtering;

public abstract class CriteriaOperator
{
    // The value of this operand for one item of the list.
    internal abstract object? Evaluate(object? item);

    // True when the item passes the filter.
    internal bool Fits(object? item) => Evaluate(item) is true;
}

public enum FunctionOperatorType
{
    StartsWith,
}

public class FunctionOperator : CriteriaOperator
{
    private readonly FunctionOperatorType _type;
    private readonly CriteriaOperator[] _operands;

    public FunctionOperator(FunctionOperatorType type, params CriteriaOperator[] operands)
    {
        _type = type;
        _operands = operands;
    }

    internal override object? Evaluate(object? item)
    {
        var prefix = Convert.ToString(_operands[1].Evaluate(item));
        if (string.IsNullOrEmpty(prefix)) return true; // an empty search keeps every row
        var text = Convert.ToString(_operands[0].Evaluate(item));
        return text != null && text.StartsWith(prefix, StringComparison.CurrentCultureIgnoreCase);
    }
}

public class OperandProperty : CriteriaOperator
{
    private readonly string _name;

    public OperandProperty(string propertyName) => _name = propertyName;

    internal override object? Evaluate(object? item)
    {
        return item?.GetType().GetProperty(_name)?.GetValue(item);
    }
}

public class ConstantValue : CriteriaOperator
{
    private readonly object? _value;

    public ConstantValue(object? value) => _value = value;

    internal override object? Evaluate(object? item) => _value;
}
