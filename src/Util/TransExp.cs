/*
 * Builds a compiled delegate for each TIn/TOut pair that creates a TOut and copies every writable
 * TOut property from the same-named property of the input, then reuses that delegate for every
 * call. The expression tree is built and compiled only once per closed generic type, so repeated
 * conversions avoid per-call reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace GifClient.Util
{
	public static class TransExp<TIn, TOut>
	{
		/// <summary>
		/// The static initializer runs the first time a given TIn/TOut pair is used; an exception
		/// from GetFunc surfaces as a type-initialization failure for that pair.
		/// </summary>
		private static readonly Func<TIn, TOut> cache = GetFunc();

		// 內部方法，生成轉換函數
		private static Func<TIn, TOut> GetFunc()
		{
			ParameterExpression parameterExpression = Expression.Parameter(typeof(TIn), "p");

			List<MemberBinding> memberBindings = new();

			foreach (var item in typeof(TOut).GetProperties())
			{
				// Read-only TOut properties are skipped. Every writable one must have a same-named
				// TIn property of an assignable type, or building the expression throws.
				if (!item.CanWrite) continue; // 只處理可寫屬性

				MemberExpression property = Expression.Property(parameterExpression, typeof(TIn).GetProperty(item.Name));
				MemberBinding memberBinding = Expression.Bind(item, property);
				memberBindings.Add(memberBinding);
			}

			// Expression.New needs a public parameterless constructor on TOut.
			MemberInitExpression memberInitExpression = Expression.MemberInit(Expression.New(typeof(TOut)), memberBindings.ToArray());
			Expression<Func<TIn, TOut>> lambda = Expression.Lambda<Func<TIn, TOut>>(memberInitExpression, parameterExpression);

			return lambda.Compile();
		}

		// 外部方法，進行小到大(如VM->Model)轉換
		public static TOut Trans(TIn tIn)
		{
			return cache(tIn);
		}
	}
}
