/*
 * Colors a set of lights from one hue and eases the lights' shared state between stored presets.
 * Each frame, Update moves a smoothed hue toward the target hue and gives every light its own
 * point on a red, green, blue wheel, offset by its index, then raised by lighten and scaled by
 * cap. Selecting a preset starts a coroutine that eases rotation, lighten, cap and intensities
 * toward it, so the colors Update computes follow the transition. GetSceneProp and
 * SaveLightChangerProp write the current state back into the preset list.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using DG.Tweening;

public class LightChanger : MonoBehaviour
{
    [SerializeField] private Light[] lights;
    [SerializeField] private float smoothRate = .05f;
    [SerializeField] private float initialHue = 0.5f;
    [SerializeField] private float shift = 1.0f;
    [SerializeField] private float easeLightDuration = 1.0f;        // LightChangerPropを切り替えた時に、変遷するまでの所要時間。
    private float _hue;

    public float lighten = 0.2f;
    public float cap = 0.8f;
    public float hue;
    public Transform lightParent;
    [HideInInspector] public List<Quaternion> lightRotations;       // 回転だけはリストで管理。
    public bool activeLerp = true;

    private int lightChangerPropIndex;
    public List<LightChangerProp> lightChangerProps;                // リストで管理。
    private LightChangerProp currentLightChangerProp;
    private Coroutine easeLightCoroutine;

    public void ResetHue()
    {
        _hue = hue = initialHue;
    }

    public void AddHue( float amount )
    {
        hue += amount;
    }
    
    public void Update() {
        // This is a frame-rate-independent smoothing factor. At 60 fps the exponent is 1 and the
        // factor equals smoothRate (0.05). At 30 fps it is 1 - 0.95^2 = 0.0975, so the same share
        // of the gap is closed per second.
        float smoothRateTmp = 1.0f - Mathf.Pow(1.0f-smoothRate, Time.deltaTime*60.0f);

        _hue = LerpHue(_hue, hue, smoothRateTmp);
        
        ChangeHue(_hue);
        
        hue %= 3.0f;
    }
    
    /// <summary>
    /// Hue is scaled by 120 so a span of 3 maps to 360 degrees and LerpAngle takes the shorter way
    /// round. This is why wrapping the target into 0 to 3 causes no jump. From 2.9 to 0.1 it moves
    /// forward (348 toward 372 degrees), so the result may lie outside 0 to 3.
    /// </summary>
    float LerpHue( float from, float to, float n ) {
        float c = 120.0f;
        
        float r = Mathf.LerpAngle( from*c, to*c, n );
        r /= c;
        return r;
    }
    
    /// <summary>
    /// Light i sits at shift*i/count plus hue/count. With three lights and shift 1, hue 0 gives 0,
    /// 1/3 and 2/3, and raising hue by 3 turns each light once round the wheel.
    /// </summary>
    void ChangeHue( float hue ) {
        int count = lights.Length;
        for (int i = 0; i < lights.Length; i++ ) {
            float shifted = shift*i / count;
            float add = hue / count;
            
            lights[ i ].color = GetColorByHue(shifted+add);
        }
    }

    /// <summary>
    /// This uses the target hue, not the smoothed one, so while smoothing it can differ from the
    /// color the light shows.
    /// </summary>
    public Color GetLightColor( int index )
    {
        int count = lights.Length;

        float shifted = shift * index / count;
        float add = hue / count;

        return GetColorByHue(shifted + add);
    }

    /// <summary>
    /// The wheel's thirds crossfade red to green, green to blue and blue to red with InOutSine
    /// easing. Then lighten is added and the sum is multiplied by cap. For hue 0.5: segment 1, rate
    /// 0.5, so g = b = 0.5; with lighten 0.2 and cap 0.8 the color is (0.16, 0.56, 0.56).
    /// </summary>
    Color GetColorByHue( float hue )
    {
        hue = Mathf.Repeat(hue, 1.0f);

        float mode = Mathf.Floor(hue * 3f);
        float rate = (hue * 3) % 1f;
        rate = DOVirtual.EasedValue( 0f, 1f, rate, Ease.InOutSine );

        float r = 0f;
        float g = 0f;
        float b = 0f;

        if (mode == 0) {
            r = 1.0f - rate;
            g = rate;
        };

        if (mode == 1) {
            g = 1.0f - rate;
            b = rate;
        };

        if (mode == 2) {
            b = 1.0f - rate;
            r = rate;
        };

        r += lighten;
        g += lighten;
        b += lighten;

        r *= cap;
        g *= cap;
        b *= cap;

        return new Color(r, g, b);
    }

    public void ResetLightChangerProp()
    {
        lightChangerPropIndex = 0;
        SetLightChangerProp( lightChangerPropIndex );
    }

    public void NextLightChangerProp()
    {
        // Wrapping skips index 0, so cycling visits only 1 to Count-1, or stays at 0 with a single
        // prop. Index 0 is reached through ResetLightChangerProp.
        lightChangerPropIndex++;
        lightChangerPropIndex %= lightChangerProps.Count;

        if( lightChangerPropIndex == 0 && lightChangerProps.Count > 1 ){
            lightChangerPropIndex++;
        }

        SetLightChangerProp( lightChangerPropIndex );
    }

    /// <summary>
    /// Stopping the running ease keeps two coroutines from writing the same fields. The new ease
    /// starts from wherever the stopped one left off, because EaseLightChange reads the current
    /// values when it begins.
    /// </summary>
    public void SetLightChangerProp( int index )
    {
        currentLightChangerProp = lightChangerProps[ index ];
        if( easeLightCoroutine != null ){
            StopCoroutine( easeLightCoroutine );
        }
        easeLightCoroutine = StartCoroutine( EaseLightChange() );
    }

    IEnumerator EaseLightChange()
    {
        Quaternion _rotation = lightParent.rotation;
        float _lighten = lighten;
        float _cap = cap;
        List<float> _lightsIntensity = new List<float>();
        for( int i = 0; i < lights.Length; i++ ){
            _lightsIntensity.Add( lights[ i ].intensity );
        }

        if( activeLerp ){
            float progress = 0f;
            float v = 1.0f / easeLightDuration;

            while( progress < 1f ){
                progress += v * Time.deltaTime;

                float t = DOVirtual.EasedValue(0f, 1f, progress, Ease.InOutCirc);
                lightParent.rotation = Quaternion.Slerp( _rotation, currentLightChangerProp.rotation, t );
                lighten = Mathf.Lerp( _lighten, currentLightChangerProp.lighten, t );
                cap = Mathf.Lerp( _cap, currentLightChangerProp.cap, t );
                for( int i = 0; i < currentLightChangerProp.lightIntensity.Length; i++ ){
                    lights[ i ].intensity = Mathf.Lerp( _lightsIntensity[ i ], currentLightChangerProp.lightIntensity[ i ], t );
                }

                yield return null;
            }
        }
        // These are assigned exactly after the loop, or at once when activeLerp is false, so the
        // preset's values are reached either way.
        lightParent.rotation = currentLightChangerProp.rotation;
        lighten = currentLightChangerProp.lighten;
        cap = currentLightChangerProp.cap;
        // Only as many lights as the preset has intensities are set, and each of those indices
        // must exist in lights.
        for( int i = 0; i < currentLightChangerProp.lightIntensity.Length; i++ ){
            lights[ i ].intensity = currentLightChangerProp.lightIntensity[ i ];
        }
    }

    public void SaveLightChangerProp( LightChangerProp prop, int index )
    {
        lightChangerProps[ index ] = prop;
    }

    /// <summary>
    /// This reads exactly the first three lights, so lights needs at least three entries.
    /// </summary>
    public LightChangerProp GetSceneProp()
    {
        LightChangerProp lightChangerProp = new LightChangerProp(
            lightParent.rotation,           // 回転
            lighten,                        // 輝度加算
            cap,                            // 輝度乗算
            new float[]{
                lights[ 0 ].intensity,      // 光源の輝度
                lights[ 1 ].intensity,   
                lights[ 2 ].intensity
            } 
        );
        return lightChangerProp;
    }
}

[Serializable]
public struct LightChangerProp
{
    public Quaternion rotation;
    public float lighten;
    public float cap;
    public float[] lightIntensity;

    public LightChangerProp( Quaternion rotation, float lighten, float cap, float[] lightIntensity )
    {
        this.rotation = rotation;
        this.lighten = lighten;
        this.cap = cap;
        this.lightIntensity = lightIntensity;
    }

    static public LightChangerProp GetDefaultProp()
    {
        LightChangerProp lightChangerProp = new LightChangerProp(
            Quaternion.identity,               // 回転
            1.0f,                              // 輝度加算
            1.5f,                              // 輝度乗算
            new float[]{ 
                0.2f,                          // 光源の輝度
                0.8f,   
                0.8f
            }
        );

        return lightChangerProp;
    }
}
