// Image-effect shader of BWEffect: blends each pixel from its own colour (_bwBlend 0) to its grey luminance (1).
Shader "Hidden/BWDiffuse"
{
    Properties
    {
        _MainTex ("Base (RGB)", 2D) = "white" {}
        _bwBlend ("Black & White blend", Range (0, 1)) = 0
    }
    SubShader
    {
        Pass
        {
            CGPROGRAM
            #pragma vertex vert_img
            #pragma fragment frag
            #include "UnityCG.cginc"

            uniform sampler2D _MainTex;
            uniform float _bwBlend;

            float4 frag (v2f_img i) : COLOR
            {
                float4 c = tex2D(_MainTex, i.uv);
                float lum = c.r * 0.3 + c.g * 0.59 + c.b * 0.11;
                c.rgb = lerp(c.rgb, float3(lum, lum, lum), _bwBlend);
                return c;
            }
            ENDCG
        }
    }
}
