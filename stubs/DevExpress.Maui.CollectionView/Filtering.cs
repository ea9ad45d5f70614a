// Stand-in for DevExpress.Data.Filtering (not available here): the filter criteria that the pages give
// DXCollectionView.FilterExpression. Only StartsWith(property, constant) is built by the code; it is
// evaluated against each item by reflection, ignoring case.
using System.Reflection;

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
        switch (_type)
        {
            case FunctionOperatorType.StartsWith:
                if (_operands.Length != 2) throw new InvalidOperationException("StartsWith takes two operands.");
                var prefix = Convert.ToString(_operands[1].Evaluate(item));
                if (string.IsNullOrEmpty(prefix)) return true; // an empty search keeps every row
                var text = Convert.ToString(_operands[0].Evaluate(item));
                return text != null && text.StartsWith(prefix, StringComparison.CurrentCultureIgnoreCase);
            default:
                throw new NotSupportedException(_type.ToString());
        }
    }
}

public class OperandProperty : CriteriaOperator
{
    private readonly string _name;

    public OperandProperty(string propertyName) => _name = propertyName;

    internal override object? Evaluate(object? item)
    {
        if (item == null) return null;
        var type = item.GetType();
        const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance;
        if (type.GetProperty(_name, flags) is { } property) return property.GetValue(item);
        if (type.GetField(_name, flags) is { } field) return field.GetValue(item);
        return null;
    }
}

public class ConstantValue : CriteriaOperator
{
    private readonly object? _value;

    public ConstantValue(object? value) => _value = value;

    internal override object? Evaluate(object? item) => _value;
}
