/*
 * Maps a progress value, normally from 0 to 1, onto eased animation curves. Each ease function
 * reshapes that progress, and GetCoeff picks one by Easing value and supplies fixed amplitude,
 * period and bounce arguments. The functions are pure and share no state. Back and elastic curves
 * overshoot, so results can fall outside 0..1.
 */
using UnityEngine;

public static class CustomTweensHelper
{
    /// <summary>
    /// Styles that GetCoeff selects; any value without its own case falls to easeInOutCubic, which
    /// among these members is only InOutCubic.
    /// </summary>
    public enum Easing
    {
        OutBack,
        InElastic,
        InOutBack,
        InExpo,
        OutBounce,
        OutExpo,
        InOutElastic,
        Normal,
        OutElastic,
        InOutExpo,
        InOutCubic,
        InBounce
    }
    
    /// <summary>
    /// Shifting progress to run from -1 to 0 makes the cubic end at exactly 1; e.g. coeff 0.8
    /// becomes -0.2, giving 0.04 * 1.1613 + 1 ≈ 1.046, above the target.
    /// </summary>
    public static float easeOutBack(float coeff)
    {
        const float s = 1.70158f;
        coeff--;
        return coeff * coeff * ((s + 1) * coeff + s) + 1;
    }
    
    public static float easeInElastic(float coeff)
    {
        // Inputs approximately at 0 or 1 snap to exact endpoints.
        if (Mathf.Approximately(coeff, 0)) return 0;
        if (Mathf.Approximately(coeff, 1)) return 1;
        
        float s = 1.70158f;
        float p = 0.3f;
        // This reduces to p / 4 (0.075), a quarter period, so at coeff 1 the sine is sin(-π/2) and
        // the result is exactly 1.
        s = p / (2 * Mathf.PI) * Mathf.PI / 2;
		
        coeff--;
        return -(Mathf.Pow(2, 10 * coeff) * Mathf.Sin((coeff - s) * (2 * Mathf.PI) / p));
    }
    
    /// <summary>
    /// Splits progress at 0.5: the first half is a back ease-in on t*2 scaled into 0..0.5, the
    /// second a back ease-out on t*2-2 lifted into 0.5..1, dipping below 0 early and rising above 1
    /// late.
    /// </summary>
    public static float easeInOutBack(float t)
    {
        const float s = 1.70158f * 1.525f;

        t *= 2;
        if (t < 1) return 0.5f * (t * t * ((s + 1) * t - s));
        t -= 2;
        return 0.5f * (t * t * ((s + 1) * t + s) + 2);
    }
    
    public static float easeInExpo(float t)
    {
        // The zero check is needed because 2^(10 * -1) is about 0.001, not 0.
        return (t == 0) ? 0 : Mathf.Pow(2, 10 * (t - 1));
    }
    
    public static float easeOutExpo(float t)
    {
        // At t 1 the formula gives about 0.999, so 1 is returned exactly; inputs just below 1
        // still stop short.
        return (t == 1) ? 1 : (-Mathf.Pow(2, -10 * t) + 1);
    }
    
    /// <summary>
    /// Four parabolic arcs split at 4/11, 8/11 and 10/11, each reaching c at its edges; c is the
    /// end value and a scales how far each later bounce drops below c. With a and c both 1 the arcs
    /// match those in easeOutBounce(t, b, c, d).
    /// </summary>
    static float easeOutBounceHelper_(float t, float c, float a)
    {
        if (t == 1) return c;
        if (t < (4 / 11.0f)) return c * (7.5625f * t * t);
        if (t < (8 / 11.0f))
        {
            t -= (6 / 11.0f);
            return -a * (1 - (7.5625f * t * t + .75f)) + c;
        }
        if (t < (10 / 11.0f))
        {
            t -= (9 / 11.0f);
            return -a * (1 - (7.5625f * t * t + .9375f)) + c;
        }

        t -= (21 / 22.0f);
        return -a * (1 - (7.5625f * t * t + .984375f)) + c;
    }
    
    /// <summary>
    /// The default a deepens the bounces: at t 6/11 the first bounce bottoms at 1 - 1.50158 * 0.25
    /// ≈ 0.625 instead of 0.75.
    /// </summary>
    public static float easeOutBounce(float t, float a = 1.50158f)
    {
        return easeOutBounceHelper_(t, 1.0f, a);
    }
    
    /// <summary>
    /// Amplitude below 1 is raised to 1 with phase s a quarter period; otherwise s comes from
    /// Asin(1 / amplitude). Either way both halves meet at 0.5 when t*2 reaches 1; GetCoeff's 1, 1
    /// gives s = 0.25.
    /// </summary>
    public static float easeInOutElastic(float t, float amplitude, float period)
    {
        if (t == 0) return 0;
        if (t == 1) return 1;
        
        t *= 2;

        float s;
        if (amplitude < 1)
        {
            amplitude = 1;
            s = period / 4;
        }
        else
        {
            s = period / (2 * Mathf.PI) * Mathf.Asin(1 / amplitude);
        }

        if (t < 1)
        {
            return -.5f * (amplitude * Mathf.Pow(2, 10 * (t - 1)) * Mathf.Sin((t - 1 - s) * 2 * Mathf.PI / period));
        }

        return amplitude * Mathf.Pow(2, -10 * (t - 1)) * Mathf.Sin((t - 1 - s) * 2 * Mathf.PI / period) * .5f + 1;
    }
    
    /// <summary>
    /// a is raised to at least c, and s is the phase at which a * sin equals -c at t 0, so the
    /// curve starts at 0; with GetCoeff's a 1.2 and p 1, s = asin(0.833) / 2π ≈ 0.157.
    /// </summary>
    static float easeOutElasticHelper_(float t, float b, float c, float d, float a, float p)
    {
        if (t == 0) return 0;
        if (t == 1) return c;

        float s;
        if (a < c)
        {
            a = c;
            s = p * 0.25f;
        }
        else
        {
            s = p / (Mathf.PI * 2) * Mathf.Asin(c / a);
        }

        // The 2^(-10t) factor decays the oscillation so the value settles on c.
        return (a * Mathf.Pow(2, -10 * t) * Mathf.Sin((t - s) * (2 * Mathf.PI) / p) + c);
    }
    // amplitude: 1.2f period: 1f
    public static float easeOutElastic(float t, float amplitude, float period)
    {
        return easeOutElasticHelper_(t, 0, 1, 1, amplitude, period);
    }
    
    /// <summary>
    /// Both halves equal 0.5 where they join; the endpoints are returned exactly because the
    /// exponential forms miss them slightly.
    /// </summary>
    public static float easeInOutExpo(float t)
    {
        if (t == 0)
            return 0;
        if (t == 1)
            return 1;

        t *= 2;
        
        if (t < 1)
            return 0.5f * Mathf.Pow(2, 10 * (t - 1));
        t = t - 1;
        return 0.5f * ( -Mathf.Pow(2, -10 * t) + 2);
		
    }
    
    /// <summary>
    /// Halves meet at 0.5; e.g. t 0.25 doubles to 0.5 and gives 0.5 * 0.125 = 0.0625.
    /// </summary>
    public static float easeInOutCubic(float t)
    {
        t *= 2;
        if (t < 1)
            return 0.5f * t * t * t;
        t -= 2;
        return 0.5f * (t * t * t + 2);
    }

    /// <summary>
    /// Runs the bounce backward from d and subtracts it from c, moving the bounces to the start;
    /// with 0, 1, 1, factor 0.2 gives 1 - easeOutBounce(0.8) ≈ 1 - 0.94 = 0.06.
    /// </summary>
    public static float easeInBounce(float t, float b, float c, float d)
    {
        return c - easeOutBounce(d-t, 0, c, d) + b;
    }

	/// <summary>
	/// t /= d turns elapsed time into a fraction of duration d; the four arcs then rise from b to b
	/// + c.
	/// </summary>
	public static float easeOutBounce(float t, float b, float c, float d)
	{
		if ((t/=d) < (4/11.0f)) {
			return c*(7.5625f*t*t) + b;
		} else if (t < (8/11.0f)) {
			t -= (6/11.0f);
			return c*(7.5625f*t*t + .75f) + b;
		} else if (t < (10/11.0f)) {
			t -= (9/11.0f);
			return c*(7.5625f*t*t + .9375f) + b;
		} else {
			t -= (21/22.0f);
			return c*(7.5625f*t*t + .984375f) + b;
		}
	}
    
    /// <summary>
    /// Maps a progress factor through the chosen style, with fixed parameters for the elastic (1, 1
    /// and 1.2, 1) and bounce (0, 1, 1) curves.
    /// </summary>
    public static float GetCoeff(float factor, Easing style)
    {
        switch (style)
        {
            case Easing.InElastic:
                return 1 - easeInElastic(1 - factor);
            case Easing.OutBack:
                return easeOutBack(factor);
            case Easing.InOutBack:
                return easeInOutBack(factor);
            case Easing.InExpo:
                return easeInExpo(factor);
            case Easing.OutBounce:
                return easeOutBounce(factor);
            case Easing.OutExpo:
                return easeOutExpo(factor);
            case Easing.InOutElastic:
                return easeInOutElastic(factor, 1, 1);
            case Easing.Normal:
                return factor;
            case Easing.OutElastic:
                return easeOutElastic(factor, 1.2f, 1);
            case Easing.InOutExpo:
                return easeInOutExpo(factor);
            case Easing.InBounce:
                return easeInBounce(factor, 0, 1, 1);
            default:
                return easeInOutCubic(factor);
        }
    }
}
