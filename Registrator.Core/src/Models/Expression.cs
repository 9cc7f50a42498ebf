using Newtonsoft.Json;
using Jalmenex.Base.Extensions;
using System;

namespace Registrator.Core.Models
{
    /// <summary> Выражение </summary>
    public class Expression
    {
        /// <summary> Оператор </summary>
        [JsonProperty("operatator")]
        public Compare Operator { get; }
        /// <summary> Источник значения для сравнения </summary>
        [JsonProperty("range_source")]
        public RangeSource RangeSource { get; }
        /// <summary> Значение для сравнения </summary>
        [JsonProperty("range_value")]
        public double RangeValue { get; }

        /// <summary> Включена ли инверсия выражения </summary>
        [JsonProperty("inverse")]
        public bool Inverse { get; }

        public Expression(Compare @operator, RangeSource rangeSource, double rangeValue, bool inverse)
        {
            Operator = @operator;
            RangeSource = rangeSource;
            RangeValue = rangeValue;
            Inverse = inverse;
        }

        /// <summary>
        /// Gives the same string as Serialize.
        /// </summary>
        public override string ToString() => JsonConvert.SerializeObject(this);

        /// <summary> Сериализует выражение </summary>
        /// <returns> Возвращает строку с выражением </returns>
        public string Serialize() => JsonConvert.SerializeObject(this);

        /// <summary> Десиреализует строку с данными для выражения </summary>
        /// <param name="expression_string"> Строка с выражением </param>
        public static Expression Deserialize(string expression_string) => JsonConvert.DeserializeObject<Expression>(expression_string);

        /// <summary> Вычислить выражение </summary>
        /// <param name="value"> Входное значение - левый операнд </param>
        /// <returns> Возвращает результат выражения </returns>
        public bool Calculate(double value, double rangeValue)
        {
            bool result = false;
            switch (Operator)
            {
                case Compare.More:
                    // More and Less use the extension's default comparison, while the equality
                    // cases use a tolerance of 1e-7, e.g. 5.00000001 counts as equal to 5.
                    result = value.IsMore(rangeValue);
                    break;
                case Compare.Less:
                    result = value.IsLess(rangeValue);
                    break;
                case Compare.MoreOrEqual:
                    result = value.IsMoreOrEqual(rangeValue, 0.0000001);
                    break;
                case Compare.LessOrEqual:
                    result = value.IsLessOrEqual(rangeValue, 0.0000001);
                    break;
                case Compare.Equal:
                    result = value.IsEqual(rangeValue, 0.0000001);
                    break;
            }

            if (Inverse)
            {
                return !result;
            }
            return result;
        }

        /// <summary>
        /// The callback turns RangeSource and RangeValue into the actual limit, for example from a
        /// channel setting.
        /// </summary>
        public bool Calculate(double value, Func<RangeSource, double, double> GetValue)
        {
            return Calculate(value, GetValue(RangeSource, RangeValue));
        }
    }
}
