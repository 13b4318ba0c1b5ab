using UnityEngine;

/// <summary>
/// Informal graphics test renderer showing the fundamental balancing curve functions.
/// </summary>
[ExecuteInEditMode]
public class GraphHelper : MonoBehaviour
{
    /// <summary>
    /// The color used for displaying the unscaled function graph.
    /// </summary>
    public Color UnscaledColor = Color.yellow;


    /// <summary>
    /// The color used for displaying the scaled function graph.
    /// </summary>
    public Color ScaledColor = Color.cyan;


    /// <summary>
    /// The color used for displaying the theoretical balancing curve.
    /// </summary>
    public Color CurveColor = new Color(1f, 0f, 0f, 0.5f);


    /// <summary>
    /// The color used for displaying the reference marks.
    /// </summary>
    public Color MarkColor = new Color(1f, 0f, 1f, 0.5f);


    /// <summary>
    /// The factor between the unscaled and scaled function graphs.
    /// </summary>
    public float UnscaledFactor = 0.05f;


    /// <summary>
    /// The start amount of the balancing function.
    /// </summary>
    public float StartAmount;


    /// <summary>
    /// The stop amount of the balancing function.
    /// </summary>
    public float StopAmount = 15000F;


    /// <summary>
    /// The increment step size of the function evaluation.
    /// </summary>
    public float IncrementStep = 10F;


    /// <summary>
    /// The underlying balancing curve type.
    /// </summary>
    public CurveType Type;


    /// <summary>
    /// The start point of the function graph.
    /// </summary>
    public Vector2 StartPoint = new Vector2(100f, 5f);


    /// <summary>
    /// The first control point of the function graph.
    /// </summary>
    public Vector2 ControlPoint1 = new Vector2(1000f, 186.5f);


    /// <summary>
    /// The second control point of the function graph.
    /// </summary>
    public Vector2 ControlPoint2 = new Vector2(8000f, 180f);


    /// <summary>
    /// The stop point of the function graph.
    /// </summary>
    public Vector2 StopPoint = new Vector2(10000f, 200f);


    /// <summary>
    /// The reference marks of the function graph.
    /// </summary>
    public Vector2[] Marks = new Vector2[] { new Vector2(100f, 5f), new Vector2(1000f, 50f), new Vector2(10000f, 200f) };


    /// <summary>
    /// The integral test amount to be computed after the curving function.
    /// </summary>
    public int TestAmount = 1000;


    /// <summary>
    /// The computed cost for the test amount.
    /// </summary>
    public int TestCost;


    /// <summary>
    /// Interpolates a curve point by the choosen curve function algorithm.
    /// </summary>
    private Vector2 Interpolate(float t)
    {
        Vector2 point = Vector2.zero;
        switch (Type)
        {
            case CurveType.QuadraticBezier:
                point = GeneralHelper.QuadraticBezierV2(StartPoint, ControlPoint2, StopPoint, t);
                break;
            case CurveType.CubicBezier:
                point = GeneralHelper.CubicBezierV2(StartPoint, ControlPoint1, ControlPoint2, StopPoint, t);
                break;
            case CurveType.Hermite:
                point = GeneralHelper.HermiteV2(StartPoint, ControlPoint1, ControlPoint2, StopPoint, t);
                break;
            case CurveType.Sinus:
                point = GeneralHelper.SinusV2(StartPoint, StopPoint, t);
                break;
            case CurveType.Piecewise:
                point.Set(t, GeneralHelper.PiecewiseLinear(PiecewiseSegments, PiecewiseFactor, t));
                break;
        }
        return point;
    }


    /// <summary>
    /// The factor for the linear part of the piecewise curve.
    /// </summary>
    public float PiecewiseFactor = 0.5f;


    /// <summary>
    /// The boundaries for the rectangle segments of the piecewise curve.
    /// </summary>
    public float[] PiecewiseSegments = new float[] { 0.125f, 0.25f, 0.5f };


    /// <summary>
    /// Scales the amount by a given scale factor. The scale factor is moved via
    /// animation curve polling.
    /// </summary>
    private float Scale(float amount)
    {
        float t = (amount - StartPoint.x) / (StopPoint.x - StartPoint.x);
        Vector2 point = Interpolate(t);
        float value = point.y;
        if (OnlyIntegers)
        {
            return Mathf.Ceil(value);
        }
        return value;
    }


    /// <summary>
    /// Whether only the computed values for the test values should be displayed as integral numbers.
    /// </summary>
    public
        bool OnlyIntegers;


    /// <summary>
    /// Draws the graphical results and optional debug markers.
    /// </summary>
    private void Update()
    {
        if (IncrementStep <= 0)
            IncrementStep = 1;

        Vector3 thisPos = transform.position;
        Vector3 point1, point2, figurePoint;
        float gridScaleX = transform.localScale.x;
        float gridScaleY = transform.localScale.y;

        // Unscale/scale, reverse scale/unscale.
        Vector3 old = Vector3.zero;
        Vector3 reverse = Vector3.zero;
        Vector3 figurePos = Vector3.zero;
        for (float investigate = StartAmount; investigate < (StopAmount + IncrementStep); investigate += IncrementStep)
        {
            float scaleInitial = investigate * UnscaledFactor;
            float scaleAuxiliary = Scale(investigate);
            float scaleMax, scaleMin;
            Color colorMax, colorMin;
            if (scaleAuxiliary > scaleInitial)
            {
                scaleMax = scaleAuxiliary;
                scaleMin = scaleInitial;
                colorMax = ScaledColor;
                colorMin = UnscaledColor;
                point1 = thisPos + old;
                point2 = thisPos + reverse;
            }
            else
            {
                scaleMax = scaleInitial;
                scaleMin = scaleAuxiliary;
                colorMax = UnscaledColor;
                colorMin = ScaledColor;
                point1 = thisPos + reverse;
                point2 = thisPos + old;
            }
            figurePos.x = investigate * gridScaleX;
            figurePos.y = scaleMax * gridScaleY;
            figurePoint = thisPos + figurePos;
            Debug.DrawLine(point1, figurePoint, colorMax, 0f, false);
            if (scaleInitial > scaleAuxiliary)
            {
                reverse = figurePos;
            }
            else
            {
                old = figurePos;
            }
            figurePos.x = investigate * gridScaleX;
            figurePos.y = scaleMin * gridScaleY;
            figurePoint = thisPos + figurePos;
            Debug.DrawLine(point2, figurePoint, colorMin, 0f, false);
            if (scaleInitial > scaleAuxiliary)
            {
                old = figurePos;
            }
            else
            {
                reverse = figurePos;
            }
        }

        // Curve function approximate equation.
        old = Vector3.zero;
        for (float investigate = StartAmount; investigate < (StopAmount + IncrementStep); investigate += IncrementStep)
        {
            figurePos = Interpolate((investigate - StartPoint.x) / (StopPoint.x - StartPoint.x));
            figurePos.x *= gridScaleX;
            figurePos.y *= gridScaleY;
            point1 = thisPos + old;
            figurePoint = thisPos + figurePos;
            Debug.DrawLine(point1, figurePoint, CurveColor, 0f, false);
            old = figurePos;
        }

        // Marks.
        foreach (Vector2 mark in Marks)
        {
            point1 = thisPos;
            point1.x += mark.x * gridScaleX;
            figurePos = point1;
            figurePos.y += mark.y * gridScaleY;
            Debug.DrawLine(point1, figurePos, MarkColor, 0f, false);
        }


        TestCost = Mathf.CeilToInt(Scale(TestAmount));
    }


    /// <summary>
    /// The animation curve.
    /// </summary>
    public enum CurveType
    {
        /// <summary>
        /// A quadratic bezier curve.
        /// </summary>
        QuadraticBezier,      // 2 points (first at 0|0), 1 control point: growing first, then almost linear


        /// <summary>
        /// A cubic bezier curve.
        /// </summary>
        CubicBezier,          // 3 points (first at 0|0), 2 control points: growing first, then almost linear; max must be reached at its last point


        /// <summary>
        /// A hermite interpolating curve.
        /// </summary>
        Hermite,              // 3 points (first at 0|0), 2 tangents: growing first, then almost linear


        /// <summary>
        /// A sinus curve.
        /// </summary>
		Sinus,                // 2 points (first at 0|0): growing, then small change in the end


        /// <summary>
        /// A piecewise-function curve.
        /// </summary>
        Piecewise             // Rectangle segments in boundaries [Segment0, Segment1, Segment2, ..., Segment(n-2)] (scaling by factor)
    }
}
