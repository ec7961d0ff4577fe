using System;
using System.ComponentModel;
using System.Drawing.Design;

namespace Engine.MathEx
{
	/// <summary>
	/// 角度。
	/// </summary>
	[TypeConverter(typeof(DegreeTypeConverter))]
	public struct Degree : IComparable<Degree>, IComparable<float>
	{
		float value;

		/// <summary>
		/// Default of zero
		/// </summary>
		public static readonly Degree Zero;

		/// <summary>
		/// 用浮点数初始化的构造函数。
		/// </summary>
		public Degree( float degrees )
		{
			value = degrees;
		}

		/// <summary>
		/// 用整数初始化的构造函数。
		/// </summary>
		public Degree( int degrees )
		{
			value = degrees;
		}

		/// <summary>
		/// 拷贝构造函数。
		/// </summary>
		public Degree( Degree d)
		{
			value = d.value;
		}

		/// <summary>
		/// 用弧度构造。
		/// </summary>
		public Degree( Radian r )
		{
			value = r.InDegrees();
		}

		/// <summary>
		/// Static constructor
		/// </summary>
		static Degree()
		{
			Zero = new Degree( 0 );
		}

		/// <summary>
		/// 转换成弧度。
		/// </summary>
		public Radian InRadians()
		{
			return MathFunctions.DegToRad( value );
		}

		/// <summary>
		/// 隐式转换浮点数到角度。
		/// </summary>
		public static implicit operator Degree( float value )
		{
			return new Degree( value );
		}

		/// <summary>
		/// 隐式转换整数到角度。
		/// </summary>
		public static implicit operator Degree( int value )
		{
			return new Degree( value );
		}

		/// <summary>
		/// 隐式转换弧度到角度。
		/// </summary>
		public static implicit operator Degree( Radian value )
		{
			return new Degree( value );
		}

		/// <summary>
		/// 隐式转换角度到浮点数。
		/// </summary>
		public static implicit operator float( Degree value )
		{
			return value.value;
		}

		/// <summary>
		/// 相加。
		/// </summary>
		public static Degree operator +( Degree left, float right )
		{
			return left.value + right;
		}

		/// <summary>
		/// 相加。
		/// </summary>
		public static Degree operator +( Degree left, int right )
		{
			return left.value + right;
		}

		/// <summary>
		/// 相加。
		/// </summary>
		public static Degree operator +( Degree left, Degree right )
		{
			return left.value + right.value;
		}

		/// <summary>
		/// 相加。
		/// </summary>
		public static Degree operator +( Degree left, Radian right )
		{
			return left + right.InDegrees();
		}

		/// <summary>
		/// 相反。
		/// </summary>
		public static Degree operator -( Degree r )
		{
			return -r.value;
		}

		/// <summary>
		/// 相减。
		/// </summary>
		public static Degree operator -( Degree left, float right )
		{
			return left.value - right;
		}

		/// <summary>
		/// 相减。
		/// </summary>
		public static Degree operator -( Degree left, int right )
		{
			return left.value - right;
		}

		/// <summary>
		/// 相减。
		/// </summary>
		public static Degree operator -( Degree left, Degree right )
		{
			return left.value - right.value;
		}

		/// <summary>
		/// 相减。
		/// </summary>
		public static Degree operator -( Degree left, Radian right )
		{
			return left - right.InDegrees();
		}

		/// <summary>
		/// 相乘。
		/// </summary>
		public static Degree operator *( Degree left, float right )
		{
			return left.value * right;
		}

		/// <summary>
		/// 相乘。
		/// </summary>
		public static Degree operator *( Degree left, int right )
		{
			return left.value * right;
		}

		/// <summary>
		/// 相乘。
		/// </summary>
		public static Degree operator *( float left, Degree right )
		{
			return left * right.value;
		}

		/// <summary>
		/// 相乘。
		/// </summary>
		public static Degree operator *( int left, Degree right )
		{
			return left * right.value;
		}

		/// <summary>
		/// 相乘。
		/// </summary>
		public static Degree operator *( Degree left, Degree right )
		{
			return left.value * right.value;
		}

		/// <summary>
		/// 相乘。
		/// </summary>
		public static Degree operator *( Degree left, Radian right )
		{
			return left.value * right.InDegrees();
		}

		/// <summary>
		/// 除。
		/// </summary>
		public static Degree operator /( Degree left, float right )
		{
			return left.value / right;
		}

		/// <summary>
		/// 小于。
		/// </summary>
		public static bool operator <( Degree left, Degree right )
		{
			return left.value < right.value;
		}

		/// <summary>
		/// 等于。
		/// </summary>
		public static bool operator ==( Degree left, Degree right )
		{
			return left.value == right.value;
		}

		/// <summary>
		/// 不相等于。
		/// </summary>
		public static bool operator !=( Degree left, Degree right )
		{
			return left.value != right.value;
		}

		/// <summary>
		/// 大于。
		/// </summary>
		public static bool operator >( Degree left, Degree right )
		{
			return left.value > right.value;
		}


		/// <summary>
		/// 是否相等。
		/// </summary>
		public override bool Equals( object obj )
		{
			return ( obj is Degree ) && ( this == (Degree)obj );
		}

		/// <summary>
		/// 返回本结构的散列编码。
		/// </summary>
		public override int GetHashCode()
		{
			return value.GetHashCode();
		}

		/// <summary>
		/// 比较。
		/// </summary>
		public int CompareTo( Degree other )
		{
			return value.CompareTo( (float)other );
		}

		/// <summary>
		/// 比较。
		/// </summary>
		public int CompareTo( Radian other )
		{
			return value.CompareTo( other.InDegrees() );
		}

		/// <summary>
		/// 比较。
		/// </summary>
		public int CompareTo( float other )
		{
			return value.CompareTo( other );
		}

		/// <summary>
		/// 从字符串解析。
		/// </summary>
		[LogicSystemBrowsable( true )]
		public static Degree Parse( string text )
		{
			return new Degree( float.Parse( text ) );
		}

		/// <summary>
		/// 字符串表示。
		/// </summary>
		public override string ToString()
		{
			return value.ToString();
		}
	}

	/// <summary>
	/// Type converter of <see cref="Degree"/>.
	/// </summary>
	public class DegreeTypeConverter : TypeConverter
	{
		public override bool CanConvertFrom( ITypeDescriptorContext context, Type sourceType )
		{
			return sourceType == typeof( string );
		}

		public override object ConvertFrom( ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value )
		{
			if( value.GetType() == typeof( string ) )
			{
				try
				{
					return Degree.Parse( (string)value );
				}
				catch( Exception )
				{
					throw;
				}
			}
			else
				return base.ConvertFrom( context, culture, value );
		}
	}
}
