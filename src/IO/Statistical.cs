namespace ValteTra.IO
{
	/// <summary>
	/// Holds a least-squares line fit and an ascending-power polynomial evaluator.
	/// </summary>
	public class Statistical
	{
		#region Nested type: FitPolynomial

		// Y = a1*Xn + a2*Xn-1 + a3*Xn-2 + ... + an*X^0
		// Y is a column vector [y1 y2 y3 ... yn]
		// X is a matrix made of powers of xn, xn-1, ... 1
		// Xp is the transpose of X
		// XpX a matrix with square rows and columns
		// a column vector [a1 a2 a3 ... an]
		// a = (XpX)^-1 * XpY
		public class FitPolynomial
		{
			/// <summary>
			/// Only Order 1 is solved. Solve reads just the first two coefficients.
			/// </summary>
			public readonly int Order;
			private readonly double[] xPowers;
			private readonly double[] yVector;

			public FitPolynomial(int vOrder)
			{
				Order = vOrder;
				// Y = X*b
				// Xt*Y = Xt*X*b
				// (Xt*X)^-1 * Xt*Y = b + I*error
				// Given Order it is easy to solve by creating a square matrix xPowers
				// of order Order+1 and a column vector yPowers of size order+1.
				xPowers = new double[1 + Order + 1]; // square matrix 
				// yVector holds Σy, Σxy, ... up to Order.
				yVector = new double[1 + Order]; // column vector 
			}
			public void Add(double vX, double vY)
			{
				double xPow = 1.0;
				for (int i = 0; i <= Order; i++)
				{
					xPowers[i] += xPow;
					yVector[i] += xPow*vY;
					xPow *= vX;
				}
				xPowers[Order + 1] += xPow;
			}

			// This is a brute force, specialized solution.
			// See, for instance, 
			// http://sfb649.wiwi.hu-berlin.de/fedc_homepage/xplore/ebooks/html/spm/spmhtmlnode34.html
			public double[] Solve()
			{
				var Solution = new double[Order + 1];
				// This is Cramer's rule for the 2x2 normal equations. With fewer than two distinct
				// x values, Det is zero and the coefficients come out non-finite.
				double Det = xPowers[0] * xPowers[2] - xPowers[1] * xPowers[1];
				// Solution[0] is the intercept and Solution[1] the slope, lowest power first, as
				// Polynomial expects.
				Solution[0] = (xPowers[2] * yVector[0] - xPowers[1] * yVector[1]) / Det;
				Solution[1] = (xPowers[0] * yVector[1] - xPowers[1] * yVector[0]) / Det;
				return Solution;
			}
		}

		#endregion

		public class Polynomial
		{
			private readonly double[] Coefficients;
			public Polynomial(double[] vCoefficients)
			{
				// The array is copied, so later changes to the caller's array do not affect this
				// polynomial.
				Coefficients = (double[])vCoefficients.Clone();

			}
			/// <summary>
			/// Evaluates the sum of Coefficients[i]*x^i. Example: [1, 0.01] at x=10 gives 1.1.
			/// </summary>
			public double X(double vX)
			{
				double Value = 0, x = 1;
				for (int i = 0; i < Coefficients.Length; i++)
				{
					Value += Coefficients[i] * x;
					x *= vX;
				}
				return Value;
			}
		}
	}
}
