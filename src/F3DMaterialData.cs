/*
 * Gathers one material's export values: a type, a name, and for each channel a colour or factor, a
 * texture map, an enable flag and an amount. The empty constructor keeps type None and the field
 * defaults. The copy constructor takes every public field of another instance. The FBX constructor
 * fills the channels from one FBXFileMaterial through createMap, so each map's enable flag is true
 * exactly when that channel's texture name is non-empty, and every map gets its own
 * F3DTextureCoords read from that material's offset and tiling.
 */
using System.Reflection;
using UnityEngine;

/// <summary>
/// A material as writeMaterial writes it. One made from an FBXFileMaterial is Standard, and each
/// FBX channel feeds the field of the same channel; a map is made only where a texture is named.
/// </summary>
public class F3DMaterialData
{
    /// <summary>
    /// Of the constructors, only the FBX one sets Standard; the empty one leaves None and the copy
    /// takes the source's type.
    /// </summary>
    public F3DMaterialType type = F3DMaterialType.None;
    public string matName = string.Empty;
    public F3DMaterialData bakedMaterial;
    public F3DMaterialData map2;
    public bool twoSided;
    /// <summary>
    /// 1 is fully opaque; the FBX constructor stores 1 - transparentFactor, so a transparentFactor
    /// of 0.25 gives 0.75.
    /// </summary>
    public float opacity = 1f;
    public float ior = 1f;

    public bool selfIllumMapEnable;
    public F3DTextureMapData selfIllumMap;
    public float selfIllumMapAmount = 1f;
    public bool useSelfIllumColor;
    public Color selfIllumColor = new Color(0, 0, 0);
    public float selfIllumAmount;

    public Color diffuseColor = Color.white;
    public bool diffuseMapEnable;
    public F3DTextureMapData diffuseMap;
    public float diffuseMapAmount = 1f;

    public Color specularColor = Color.white;
    public float specularLevel;
    public float glossiness;
    public bool specularLevelMapEnable;
    public F3DTextureMapData specularLevelMap;
    public float specularLevelMapAmount = 1f;
    public bool specularMapEnable;
    public F3DTextureMapData specularMap;
    public float specularMapAmount = 1f;

    public bool opacityMapEnable;
    public F3DTextureMapData opacityMap;
    public float opacityMapAmount = 1f;

    public bool bumpMapEnable;
    public F3DTextureMapData bumpMap;
    public float bumpMapAmount = 1f;

    public bool reflectionMapEnable;
    public F3DTextureMapData reflectionMap;
    public float reflectionMapAmount = 1f;

    public bool refractionMapEnable;
    public F3DTextureMapData refractionMap;
    public float refractionMapAmount = 1f;

    public bool displacementMapEnable;
    public F3DTextureMapData displacementMap;
    public float displacementMapAmount = 1f;

    public bool ambientMapEnable;
    public F3DTextureMapData ambientMap;
    public float ambientMapAmount = 1f;

    public bool filterMapEnable;
    public F3DTextureMapData filterMap;
    public float filterMapAmount = 1f;

    public F3DMaterialData()
    {
    }

    public F3DMaterialData(F3DMaterialData source)
    {
        // Reference fields such as the maps and bakedMaterial end up shared with source rather
        // than cloned, so changing a map through the copy changes the source's map too; a null
        // source makes GetValue throw.
        foreach (FieldInfo field in typeof(F3DMaterialData).GetFields())
        {
            field.SetValue(this, field.GetValue(source));
        }
    }

    public F3DMaterialData(FBXFileMaterial material)
    {
        type = F3DMaterialType.Standard;
        // The name comes from the diffuse texture, so two FBX materials with the same diffuse
        // texture get the same matName.
        matName = material.diffuseTexName;
        // writeMaterial reads the baked material unguarded; an empty one is not Standard, so
        // nothing is baked.
        bakedMaterial = new F3DMaterialData();

        diffuseColor = material.diffuseColor;
        diffuseMap = createMap(material.diffuseTexName, material);
        diffuseMapEnable = diffuseMap != null;
        diffuseMapAmount = material.diffuseFactor;

        specularColor = material.specularColor;
        specularLevel = material.specularFactor;
        // FBX's shininess exponent runs to about 100; glossiness is a fraction.
        glossiness = material.shininessFactor / 100f;
        specularMap = createMap(material.specularName, material);
        specularMapEnable = specularMap != null;
        // specularFactor drives both the specular level and the specular map amount.
        specularMapAmount = material.specularFactor;

        // Self-illumination takes the emissive colour, with emissiveFactor used for both the
        // colour amount and the map amount.
        useSelfIllumColor = true;
        selfIllumColor = material.emissiveColor;
        selfIllumAmount = material.emissiveFactor;
        selfIllumMap = createMap(material.emissiveTexName, material);
        selfIllumMapEnable = selfIllumMap != null;
        selfIllumMapAmount = material.emissiveFactor;

        ambientMap = createMap(material.ambientTexName, material);
        ambientMapEnable = ambientMap != null;
        // Ambient has no colour field here; only its map and amount are filled.
        ambientMapAmount = material.ambientFactor;

        // A normal map is exported as a NormalBump map around its bitmap; it takes the place of
        // a plain bump map.
        if (!string.IsNullOrEmpty(material.normalTexName))
        {
            bumpMap = new F3DTextureMapData(F3DTextureMapType.NormalBump, material.normalTexName, material);
            // Both the wrapper and its inner bitmap carry normalTexName and coords of their own;
            // createMap cannot return null here because the name was just checked as non-empty.
            bumpMap.normalMap = createMap(material.normalTexName, material);
        }
        else
        {
            bumpMap = createMap(material.bumpTexName, material);
        }
        // True when either a normal or a bump texture is named.
        bumpMapEnable = bumpMap != null;
        bumpMapAmount = material.bumpFactor;

        opacity = 1f - material.transparentFactor;
        // Only the reflection amount is set; the reflection, refraction, opacity, displacement and
        // filter maps stay null with their flags false.
        reflectionMapAmount = material.reflectionFactor;
    }

    private static F3DTextureMapData createMap(string textureName, FBXFileMaterial material)
    {
        // A null or empty name yields no map, which the caller turns into a false enable flag.
        if (string.IsNullOrEmpty(textureName))
        {
            return null;
        }
        return new F3DTextureMapData(F3DTextureMapType.BITMAP, textureName, material);
    }
}
