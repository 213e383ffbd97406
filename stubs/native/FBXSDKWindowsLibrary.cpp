// Stand-in for the native "FBXSDKWindowsLibrary" that the C# importer classes call.
// The real library can't be had here; this one reads the FBX file through Debian's assimp and
// answers every function the C# side calls from what assimp reads. Each node that holds meshes
// gets one mesh; assimp splits it into one aiMesh per material, and each of those is one
// material and one surface of it. Strings handed out stay owned by this library; bool results
// are 4-byte ints.
#include <assimp/cimport.h>
#include <assimp/config.h>
#include <assimp/material.h>
#include <assimp/postprocess.h>
#include <assimp/scene.h>
#include <cmath>
#include <cstdio>
#include <cstring>
#include <memory>
#include <set>
#include <string>
#include <vector>

struct Material
{
    std::vector<std::string> files;
    std::string emissive, ambient, diffuse, normal, bump, specular;
    float emissiveFactor, ambientFactor, diffuseFactor, bumpFactor, specularFactor, shininess;
    float transparentFactor, displacementFactor, displacementVectorFactor, reflectionFactor;
    aiColor3D transparentColor, displacementColor, displacementVectorColor, reflectionColor;
    aiColor3D specularColor, emissiveColor, ambientColor, diffuseColor, normalColor, bumpColor;
};

struct ControlPoint
{
    aiVector3D position;
    std::vector<aiVector2D> uvs;
};

struct Mesh
{
    std::string name, transform, fileName, outDir;
    std::vector<const aiMesh*> parts;
    std::vector<Material*> materials;
    std::vector<ControlPoint> points;
    std::vector<unsigned> indices;
    std::vector<aiVector3D> normals, positions;
    std::vector<std::vector<aiVector2D>> uvLayers;
    aiColor3D color;
    unsigned lastSurfaceIndex = 0;
};

struct Node
{
    std::string name, transform, ierarchy;
    std::vector<Node*> children;
    int type = 1;
    Mesh* mesh = nullptr;
    aiVector3D position, rotation, scale;
};

struct Scene
{
    std::vector<std::unique_ptr<Node>> nodes;
    std::vector<std::unique_ptr<Mesh>> meshes;
    std::vector<std::unique_ptr<Material>> materials;
};

struct Importer
{
    const aiScene* ai = nullptr;
    std::string error;
    std::unique_ptr<Scene> scene;
};

// FBX node attribute numbers.
enum { NodeZero = 0, NodeNull = 1, NodeMesh = 4, NodeCamera = 7, NodeLight = 10 };

static std::string matrixText(const aiMatrix4x4& m)
{
    // Three axis rows, then the translation, each written x, z, y.
    char buf[512];
    snprintf(buf, sizeof(buf), "%g,%g,%g,%g,%g,%g,%g,%g,%g,%g,%g,%g",
             m.a1, m.c1, m.b1, m.a2, m.c2, m.b2, m.a3, m.c3, m.b3, m.a4, m.c4, m.b4);
    return buf;
}

static std::string texture(const aiMaterial* mat, aiTextureType type)
{
    aiString path;
    if (aiGetMaterialTexture(mat, type, 0, &path, nullptr, nullptr, nullptr, nullptr, nullptr, nullptr) != AI_SUCCESS)
        return "";
    return path.C_Str();
}

// The AI_MATKEY macros give key, type and index.
static float factor(const aiMaterial* mat, const char* key, unsigned type, unsigned index, float fallback)
{
    float value = fallback;
    aiGetMaterialFloatArray(mat, key, type, index, &value, nullptr);
    return value;
}

static aiColor3D color(const aiMaterial* mat, const char* key, unsigned type, unsigned index)
{
    aiColor4D value(0, 0, 0, 1);
    aiGetMaterialColor(mat, key, type, index, &value);
    return aiColor3D(value.r, value.g, value.b);
}

static Material* makeMaterial(const aiMaterial* mat)
{
    Material* m = new Material();
    std::set<std::string> seen;
    for (int t = aiTextureType_DIFFUSE; t < AI_TEXTURE_TYPE_MAX; t++)
    {
        for (unsigned i = 0; i < aiGetMaterialTextureCount(mat, (aiTextureType)t); i++)
        {
            aiString path;
            aiGetMaterialTexture(mat, (aiTextureType)t, i, &path, nullptr, nullptr, nullptr, nullptr, nullptr, nullptr);
            if (seen.insert(path.C_Str()).second)
                m->files.push_back(path.C_Str());
        }
    }
    m->emissive = texture(mat, aiTextureType_EMISSIVE);
    m->ambient = texture(mat, aiTextureType_AMBIENT);
    m->diffuse = texture(mat, aiTextureType_DIFFUSE);
    m->normal = texture(mat, aiTextureType_NORMALS);
    m->bump = texture(mat, aiTextureType_HEIGHT);
    m->specular = texture(mat, aiTextureType_SPECULAR);
    // assimp folds the diffuse, emissive and ambient factors into their colours.
    m->emissiveFactor = m->ambientFactor = m->diffuseFactor = 1;
    m->displacementFactor = m->displacementVectorFactor = 1;
    m->bumpFactor = factor(mat, AI_MATKEY_BUMPSCALING, 1);
    m->specularFactor = factor(mat, AI_MATKEY_SHININESS_STRENGTH, 1);
    m->shininess = factor(mat, AI_MATKEY_SHININESS, 0);
    m->transparentFactor = factor(mat, AI_MATKEY_TRANSPARENCYFACTOR, 0);
    m->reflectionFactor = factor(mat, AI_MATKEY_REFLECTIVITY, 0);
    m->transparentColor = color(mat, AI_MATKEY_COLOR_TRANSPARENT);
    m->reflectionColor = color(mat, AI_MATKEY_COLOR_REFLECTIVE);
    m->specularColor = color(mat, AI_MATKEY_COLOR_SPECULAR);
    m->emissiveColor = color(mat, AI_MATKEY_COLOR_EMISSIVE);
    m->ambientColor = color(mat, AI_MATKEY_COLOR_AMBIENT);
    m->diffuseColor = color(mat, AI_MATKEY_COLOR_DIFFUSE);
    return m;
}

static Mesh* makeMesh(Scene* scene, const aiScene* ai, const aiNode* node, const std::vector<Material*>& materials)
{
    Mesh* mesh = new Mesh();
    scene->meshes.emplace_back(mesh);
    // FBX's default colour, used when the file gives no vertex colours.
    mesh->color = aiColor3D(0.8f, 0.8f, 0.8f);
    bool hasColor = false;
    for (unsigned k = 0; k < node->mNumMeshes; k++)
    {
        const aiMesh* part = ai->mMeshes[node->mMeshes[k]];
        mesh->parts.push_back(part);
        mesh->materials.push_back(materials[part->mMaterialIndex]);
        unsigned base = (unsigned)mesh->points.size();
        unsigned layers = part->GetNumUVChannels();
        if (mesh->uvLayers.size() < layers)
            mesh->uvLayers.resize(layers);
        for (unsigned v = 0; v < part->mNumVertices; v++)
        {
            ControlPoint point;
            point.position = part->mVertices[v];
            for (unsigned l = 0; l < layers; l++)
            {
                aiVector2D uv(part->mTextureCoords[l][v].x, part->mTextureCoords[l][v].y);
                point.uvs.push_back(uv);
                mesh->uvLayers[l].push_back(uv);
            }
            mesh->points.push_back(point);
            mesh->normals.push_back(part->HasNormals() ? part->mNormals[v] : aiVector3D());
        }
        for (unsigned f = 0; f < part->mNumFaces; f++)
        {
            for (unsigned i = 0; i < part->mFaces[f].mNumIndices; i++)
            {
                unsigned index = part->mFaces[f].mIndices[i];
                mesh->indices.push_back(base + index);
                mesh->positions.push_back(part->mVertices[index]);
            }
        }
        if (!hasColor && part->HasVertexColors(0))
        {
            mesh->color = aiColor3D(part->mColors[0][0].r, part->mColors[0][0].g, part->mColors[0][0].b);
            hasColor = true;
        }
    }
    mesh->name = mesh->parts[0]->mName.length > 0 ? mesh->parts[0]->mName.C_Str() : node->mName.C_Str();
    return mesh;
}

static bool named(const aiString& a, const aiString& b)
{
    return strcmp(a.C_Str(), b.C_Str()) == 0;
}

static Node* makeNode(Scene* scene, const aiScene* ai, const aiNode* source, const std::vector<Material*>& materials)
{
    Node* node = new Node();
    scene->nodes.emplace_back(node);
    node->name = source->mName.C_Str();
    node->transform = matrixText(source->mTransformation);
    source->mTransformation.Decompose(node->scale, node->rotation, node->position);
    node->rotation *= (float)(180.0 / M_PI);

    node->type = source == ai->mRootNode ? NodeZero : NodeNull;
    for (unsigned i = 0; i < ai->mNumCameras; i++)
        if (named(ai->mCameras[i]->mName, source->mName))
            node->type = NodeCamera;
    for (unsigned i = 0; i < ai->mNumLights; i++)
        if (named(ai->mLights[i]->mName, source->mName))
            node->type = NodeLight;
    if (source->mNumMeshes > 0)
    {
        node->type = NodeMesh;
        node->mesh = makeMesh(scene, ai, source, materials);
        node->mesh->transform = node->transform;
    }
    for (unsigned i = 0; i < source->mNumChildren; i++)
        node->children.push_back(makeNode(scene, ai, source->mChildren[i], materials));
    return node;
}

static void ierarchy(const Node* node, int depth, std::string& out)
{
    out += std::string(depth, '\t') + node->name + "\n";
    for (const Node* child : node->children)
        ierarchy(child, depth + 1, out);
}

static int countChildren(const Node* node, bool recursive)
{
    int count = (int)node->children.size();
    if (recursive)
        for (const Node* child : node->children)
            count += countChildren(child, true);
    return count;
}

#define API extern "C" __attribute__((visibility("default")))

// ---- Importer and scene ----

API Importer* FBXFileImporter_create() { return new Importer(); }

API void* FBXFileImporter_DestroyAll(Importer* imp)
{
    if (imp->ai)
        aiReleaseImport(imp->ai);
    delete imp;
    return nullptr;
}

API int FBXFileImporter_ImportFileNamed(Importer* imp, const char* fileName)
{
    aiPropertyStore* props = aiCreatePropertyStore();
    aiSetImportPropertyInteger(props, AI_CONFIG_IMPORT_FBX_PRESERVE_PIVOTS, 0);
    const aiScene* ai = aiImportFileExWithProperties(fileName,
        aiProcess_Triangulate | aiProcess_JoinIdenticalVertices | aiProcess_GenNormals, nullptr, props);
    aiReleasePropertyStore(props);
    if (!ai || !ai->mRootNode)
    {
        imp->error = aiGetErrorString();
        if (imp->error.empty())
            imp->error = std::string("Can't import ") + fileName;
        return 0;
    }
    if (imp->ai)
        aiReleaseImport(imp->ai);
    imp->ai = ai;
    imp->scene.reset(new Scene());
    std::vector<Material*> materials;
    for (unsigned i = 0; i < ai->mNumMaterials; i++)
    {
        materials.push_back(makeMaterial(ai->mMaterials[i]));
        imp->scene->materials.emplace_back(materials.back());
    }
    makeNode(imp->scene.get(), ai, ai->mRootNode, materials);
    return 1;
}

API const char* FBXFileImporter_GetLastError(Importer* imp) { return imp->error.c_str(); }
API Scene* FBXFileImporter_GetScene(Importer* imp) { return imp->scene.get(); }

API Node* FBXFileScene_getRootNode(Scene* scene) { return scene->nodes.empty() ? nullptr : scene->nodes[0].get(); }
API unsigned FBXFileScene_getMeshCount(Scene* scene) { return (unsigned)scene->meshes.size(); }
API Mesh* FBXFileScene_getMeshForIndex(Scene* scene, unsigned index)
{
    return index < scene->meshes.size() ? scene->meshes[index].get() : nullptr;
}

// ---- Nodes ----

API int FBXFileNode_GetChildCountRecursive(Node* node, int recursive) { return countChildren(node, recursive != 0); }
API Node* FBXFileNode_GetChild(Node* node, int index)
{
    return index >= 0 && index < (int)node->children.size() ? node->children[index] : nullptr;
}

API const char* FBXFileNode_GetIerarchy(Node* node, int index)
{
    node->ierarchy.clear();
    ierarchy(node, index, node->ierarchy);
    return node->ierarchy.c_str();
}

API void FBXFileNode_PrintIerarchy(Node* node)
{
    fputs(FBXFileNode_GetIerarchy(node, 0), stdout);
    fflush(stdout);
}

API const char* FBXFileNode_GetName(Node* node) { return node->name.c_str(); }
API double FBXFileNode_GetPositionX(Node* node) { return node->position.x; }
API double FBXFileNode_GetPositionY(Node* node) { return node->position.y; }
API double FBXFileNode_GetPositionZ(Node* node) { return node->position.z; }
API double FBXFileNode_GetRotationX(Node* node) { return node->rotation.x; }
API double FBXFileNode_GetRotationY(Node* node) { return node->rotation.y; }
API double FBXFileNode_GetRotationZ(Node* node) { return node->rotation.z; }
API double FBXFileNode_GetScaleX(Node* node) { return node->scale.x; }
API double FBXFileNode_GetScaleY(Node* node) { return node->scale.y; }
API double FBXFileNode_GetScaleZ(Node* node) { return node->scale.z; }
API int FBXFileNode_GetNodeType(Node* node) { return node->type; }
API Mesh* FBXFileNode_GetFileMesh(Node* node) { return node->mesh; }
API const char* FBXFileNode_GetNodeTransform(Node* node) { return node->transform.c_str(); }

// ---- Control points ----

API float FBXFileControlPoint_getPositionX(ControlPoint* p) { return p->position.x; }
API float FBXFileControlPoint_getPositionY(ControlPoint* p) { return p->position.y; }
API float FBXFileControlPoint_getPositionZ(ControlPoint* p) { return p->position.z; }
API int FBXFileControlPoint_getUVCount(ControlPoint* p) { return (int)p->uvs.size(); }
API float FBXFileControlPoint_getUVx(ControlPoint* p, int layer) { return p->uvs[layer].x; }
API float FBXFileControlPoint_getUVy(ControlPoint* p, int layer) { return p->uvs[layer].y; }

// ---- Meshes ----

API int FBXFileMesh_GetControlPointCount(Mesh* m) { return (int)m->points.size(); }
API ControlPoint* FBXFileMesh_GetControlPointWithIndex(Mesh* m, int i) { return &m->points[i]; }
API int FBXFileMesh_GetPolygonsSize(Mesh* m) { return (int)m->indices.size() / 3; }
API int FBXFileMesh_GetMaterialsCount(Mesh* m) { return (int)m->materials.size(); }
API Material* FBXFileMesh_GetMaterialWithIndex(Mesh* m, int i) { return m->materials[i]; }
API int FBXFileMesh_GetUVLayerCount(Mesh* m) { return (int)m->uvLayers.size(); }
API int FBXFileMesh_GetUVLayerIndexesCount(Mesh* m, int layer) { return (int)m->uvLayers[layer].size(); }
API float FBXFileMesh_GetUVLayerX(Mesh* m, int layer, int i) { return m->uvLayers[layer][i].x; }
API float FBXFileMesh_GetUVLayerY(Mesh* m, int layer, int i) { return m->uvLayers[layer][i].y; }
API float FBXFileMesh_GetColorR(Mesh* m) { return m->color.r; }
API float FBXFileMesh_GetColorG(Mesh* m) { return m->color.g; }
API float FBXFileMesh_GetColorB(Mesh* m) { return m->color.b; }
API int FBXFileMesh_GetIndicesCount(Mesh* m) { return (int)m->indices.size(); }
API unsigned FBXFileMesh_GetIndiceWithIndex(Mesh* m, int i) { return m->indices[i]; }
API int FBXFileMesh_GetNormalsCount(Mesh* m) { return (int)m->normals.size(); }
API float FBXFileMesh_GetNormalX(Mesh* m, int i) { return m->normals[i].x; }
API float FBXFileMesh_GetNormalY(Mesh* m, int i) { return m->normals[i].y; }
API float FBXFileMesh_GetNormalZ(Mesh* m, int i) { return m->normals[i].z; }
API int FBXFileMesh_GetVerticeCount(Mesh* m) { return (int)m->points.size(); }
API float FBXFileMesh_GetVerticeX(Mesh* m, int i) { return m->points[i].position.x; }
API float FBXFileMesh_GetVerticeY(Mesh* m, int i) { return m->points[i].position.y; }
API float FBXFileMesh_GetVerticeZ(Mesh* m, int i) { return m->points[i].position.z; }
API const char* FBXFileMesh_GetName(Mesh* m) { return m->name.c_str(); }
API int FBXFileMesh_GetPositionsCount(Mesh* m) { return (int)m->positions.size(); }
API float FBXFileMesh_GetPositionX(Mesh* m, int i) { return m->positions[i].x; }
API float FBXFileMesh_GetPositionY(Mesh* m, int i) { return m->positions[i].y; }
API float FBXFileMesh_GetPositionZ(Mesh* m, int i) { return m->positions[i].z; }
API int FBXFileMesh_GetIsCCW(Mesh*) { return 1; }

API void FBXFileMesh_SetPublishPaths(Mesh* m, const char* fileName, const char* outDir)
{
    m->fileName = fileName;
    m->outDir = outDir;
}

// One file <startIndex + k>.surface per material: non-indexed triangle vertices, each
// POSITION, NORMAL, UV0 as float3, float3, float2, written x, z, y.
API void FBXFileMesh_Publish(Mesh* m, unsigned long long startIndex)
{
    unsigned written = 0;
    for (const aiMesh* part : m->parts)
    {
        std::string path = m->outDir + "/" + std::to_string(startIndex + written) + ".surface";
        FILE* file = fopen(path.c_str(), "wb");
        if (!file)
            break;
        for (unsigned f = 0; f < part->mNumFaces; f++)
        {
            for (unsigned i = 0; i < part->mFaces[f].mNumIndices; i++)
            {
                unsigned v = part->mFaces[f].mIndices[i];
                aiVector3D p = part->mVertices[v];
                aiVector3D n = part->HasNormals() ? part->mNormals[v] : aiVector3D();
                aiVector3D uv = part->HasTextureCoords(0) ? part->mTextureCoords[0][v] : aiVector3D();
                float vertex[8] = { p.x, p.z, p.y, n.x, n.z, n.y, uv.x, uv.y };
                fwrite(vertex, sizeof(float), 8, file);
            }
        }
        fclose(file);
        written++;
    }
    m->lastSurfaceIndex = (unsigned)(startIndex + written);
}

API unsigned FBXFileMesh_GetSizePerVertex(Mesh*) { return 8 * sizeof(float); }
API const char* FBXFileMesh_GetInputs(Mesh*) { return "POSITION,NORMAL,UV0"; }
API const char* FBXFileMesh_GetFormats(Mesh*) { return "float3,float3,float2"; }
API const char* FBXFileMesh_GetTransform(Mesh* m) { return m->transform.c_str(); }
API unsigned FBXFileMesh_GetLastSurfaceIndex(Mesh* m) { return m->lastSurfaceIndex; }

// ---- Materials ----

API int FBXFileMaterial_GetFileNamesCount(Material* m) { return (int)m->files.size(); }
API const char* FBXFileMaterial_GetFileNameWithIndex(Material* m, int i) { return m->files[i].c_str(); }
API const char* FBXFileMaterial_GetEmissiveName(Material* m) { return m->emissive.c_str(); }
API const char* FBXFileMaterial_GetAmbientName(Material* m) { return m->ambient.c_str(); }
API const char* FBXFileMaterial_GetDiffuseName(Material* m) { return m->diffuse.c_str(); }
API const char* FBXFileMaterial_GetNormalName(Material* m) { return m->normal.c_str(); }
API const char* FBXFileMaterial_GetBumpName(Material* m) { return m->bump.c_str(); }
API const char* FBXFileMaterial_GetSpecularName(Material* m) { return m->specular.c_str(); }
API float FBXFileMaterial_GetEmissiveFactor(Material* m) { return m->emissiveFactor; }
API float FBXFileMaterial_GetAmbientFactor(Material* m) { return m->ambientFactor; }
API float FBXFileMaterial_GetDiffuseFactor(Material* m) { return m->diffuseFactor; }
API float FBXFileMaterial_GetBumpFactor(Material* m) { return m->bumpFactor; }
API float FBXFileMaterial_GetSpecularFactor(Material* m) { return m->specularFactor; }
API float FBXFileMaterial_GetShininessFactor(Material* m) { return m->shininess; }
API float FBXFileMaterial_GetTransparentFactor(Material* m) { return m->transparentFactor; }
API float FBXFileMaterial_GetDisplacementFactor(Material* m) { return m->displacementFactor; }
API float FBXFileMaterial_GetDisplacementVectorFactor(Material* m) { return m->displacementVectorFactor; }
API float FBXFileMaterial_GetReflectionFactor(Material* m) { return m->reflectionFactor; }

#define COLOR_GETTERS(Name, field) \
    API float FBXFileMaterial_Get##Name##ColorR(Material* m) { return m->field.r; } \
    API float FBXFileMaterial_Get##Name##ColorG(Material* m) { return m->field.g; } \
    API float FBXFileMaterial_Get##Name##ColorB(Material* m) { return m->field.b; }

COLOR_GETTERS(Transparent, transparentColor)
COLOR_GETTERS(Displacement, displacementColor)
COLOR_GETTERS(DisplacementVector, displacementVectorColor)
COLOR_GETTERS(Reflection, reflectionColor)
COLOR_GETTERS(Specular, specularColor)
COLOR_GETTERS(Emissive, emissiveColor)
COLOR_GETTERS(Ambient, ambientColor)
COLOR_GETTERS(Diffuse, diffuseColor)
COLOR_GETTERS(Normal, normalColor)
COLOR_GETTERS(Bump, bumpColor)
