/*
 * Cuts mesh geometry into render batches that follow the map's octree, one batch per leaf node the
 * geometry reaches. SplitMesh reads a mesh's hardware vertex and index buffers into per-vertex
 * byte arrays and an int index list, applies the placement transform, then hands them to
 * SplitToNodes; SplitVertices starts from lists the caller already has. SplitToNodes recurses from
 * the root, cutting geometry with axis-aligned planes through each node's cell centre and passing
 * each piece to the child with matching cell bounds, and AddBatch turns what reaches a leaf into
 * buffers. Both entry points set the shared static result list first and clear it afterwards, so
 * calls must not overlap.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Engine.MapSystem;
using Engine.MathEx;
using Engine.Renderer;

namespace Engine.MapSystem
{
  internal static class MeshNodeSplitter
  {
    /// <summary>
    /// Output list that AddBatch appends to; it is only non-null while SplitMesh or SplitVertices
    /// is running.
    /// </summary>
    private static List<MeshNodeSplitter.Batch> resultBatches;
    /// <summary>
    /// Delegate cached on first use so repeated visits reuse one instance instead of allocating a
    /// new one each time.
    /// </summary>
    private static Map.VisitCellsCallback nodeCallback;

    static MeshNodeSplitter()
    {
    }

    /// <summary>
    /// Builds buffers from the lists and a bounding box from each vertex's Position element. A null
    /// index list yields a batch with null IndexData (non-indexed), but a non-null list must not be
    /// empty.
    /// </summary>
    private static void AddBatch(Map.OctreeNode node, Material material, VertexDeclaration declaration, List<byte[]> vertices, List<int> indices)
    {
      Trace.Assert(vertices.Count != 0);
      if (indices != null)
        Trace.Assert(indices.Count != 0);
      VertexData vertexData = VertexData.CreateFromList(declaration, vertices);
      IndexData indexData = indices != null ? IndexData.CreateFromList(indices, true) : null;
      Bounds bounds = Bounds.Cleared;
      // The box uses the Position element's byte offset in the packed vertex, so every vertex
      // array must follow this declaration's layout.
      int positionIndex = declaration.FindElementBySemantic(VertexElementSemantic.Position);
      int offset = declaration.Elements[positionIndex].Offset;
      foreach (byte[] vertex in vertices)
        bounds.Add(VertexBytes.ReadVec3(vertex, offset));
      MeshNodeSplitter.Batch batch = new MeshNodeSplitter.Batch();
      batch.VertexData = vertexData;
      batch.IndexData = indexData;
      batch.Material = material;
      batch.Bounds = bounds;
      MeshNodeSplitter.resultBatches.Add(batch);
    }

    /// <summary>
    /// At a leaf the geometry becomes a batch; otherwise it is split by up to three planes and each
    /// resulting piece recurses into the child whose cell bounds match it.
    /// </summary>
    private static void SplitToNodes(Map.OctreeNode node, Material material, VertexDeclaration declaration, List<byte[]> vertices, List<int> indices)
    {
      if (node.ChildNodes == null)
      {
        MeshNodeSplitter.AddBatch(node, material, declaration, vertices, indices);
      }
      else
      {
        // An axis is only split when the node spans more than one cell along it. Example:
        // CellBounds minimum (0,0,0), size (4,2,1) gives centre (2,1,0) and splits on X and Y
        // only; with MapBounds.Minimum at the origin and NodeSize 10 the planes sit at x=20 and
        // y=10.
        Vec3i size = node.CellBounds.GetSize();
        bool isX = size.X > 1;
        bool isY = size.Y > 1;
        bool isZ = size.Z > 1;
        Vec3i center = node.CellBounds.Minimum + size / 2;
        Vec3 splitPoint = Map.Instance.MapBounds.Minimum + center.ToVec3() * Map.Instance.NodeSize;
        List<MeshNodeSplitter.Piece> pieces = new List<MeshNodeSplitter.Piece>();
        // Start with all geometry as one piece covering the whole node; each axis pass can double
        // the piece count, so up to eight pieces result.
        pieces.Add(new MeshNodeSplitter.Piece(node.CellBounds, vertices, indices));
        if (isX)
        {
          List<MeshNodeSplitter.Piece> newPieces = new List<MeshNodeSplitter.Piece>(pieces.Count * 2);
          foreach (MeshNodeSplitter.Piece piece in pieces)
          {
            Boundsi pieceBounds = piece.IndexBounds;
            Plane plane = new Plane(new Vec3(1f, 0.0f, 0.0f), splitPoint.X);
            List<byte[]> vertices1;
            List<int> indices1;
            List<byte[]> vertices2;
            List<int> indices2;
            // A null vertex list from the splitter means that side got no geometry, so no piece is
            // made for it. The first output is always paired with the half whose bounds end at the
            // centre, the second with the half starting there.
            GeometrySplitter.SplitByPlane(plane, declaration, piece.Vertices, piece.Indices, out vertices1, out indices1, out vertices2, out indices2);
            if (vertices1 != null)
            {
              // The lower half keeps the piece's minimum and ends at the centre on this axis; the
              // upper half starts at the centre. Both keep the other axes as they are, so later
              // passes subdivide these halves further.
              Boundsi lowerBounds = new Boundsi(pieceBounds.Minimum, new Vec3i(center.X, pieceBounds.Maximum.Y, pieceBounds.Maximum.Z));
              newPieces.Add(new MeshNodeSplitter.Piece(lowerBounds, vertices1, indices1));
            }
            if (vertices2 != null)
            {
              Boundsi upperBounds = new Boundsi(new Vec3i(center.X, pieceBounds.Minimum.Y, pieceBounds.Minimum.Z), pieceBounds.Maximum);
              newPieces.Add(new MeshNodeSplitter.Piece(upperBounds, vertices2, indices2));
            }
          }
          pieces = newPieces;
        }
        if (isY)
        {
          List<MeshNodeSplitter.Piece> newPieces = new List<MeshNodeSplitter.Piece>(pieces.Count * 2);
          foreach (MeshNodeSplitter.Piece piece in pieces)
          {
            Boundsi pieceBounds = piece.IndexBounds;
            Plane plane = new Plane(new Vec3(0.0f, 1f, 0.0f), splitPoint.Y);
            List<byte[]> vertices1;
            List<int> indices1;
            List<byte[]> vertices2;
            List<int> indices2;
            GeometrySplitter.SplitByPlane(plane, declaration, piece.Vertices, piece.Indices, out vertices1, out indices1, out vertices2, out indices2);
            if (vertices1 != null)
            {
              Boundsi lowerBounds = new Boundsi(pieceBounds.Minimum, new Vec3i(pieceBounds.Maximum.X, center.Y, pieceBounds.Maximum.Z));
              newPieces.Add(new MeshNodeSplitter.Piece(lowerBounds, vertices1, indices1));
            }
            if (vertices2 != null)
            {
              Boundsi upperBounds = new Boundsi(new Vec3i(pieceBounds.Minimum.X, center.Y, pieceBounds.Minimum.Z), pieceBounds.Maximum);
              newPieces.Add(new MeshNodeSplitter.Piece(upperBounds, vertices2, indices2));
            }
          }
          pieces = newPieces;
        }
        if (isZ)
        {
          List<MeshNodeSplitter.Piece> newPieces = new List<MeshNodeSplitter.Piece>(pieces.Count * 2);
          foreach (MeshNodeSplitter.Piece piece in pieces)
          {
            Boundsi pieceBounds = piece.IndexBounds;
            Plane plane = new Plane(new Vec3(0.0f, 0.0f, 1f), splitPoint.Z);
            List<byte[]> vertices1;
            List<int> indices1;
            List<byte[]> vertices2;
            List<int> indices2;
            GeometrySplitter.SplitByPlane(plane, declaration, piece.Vertices, piece.Indices, out vertices1, out indices1, out vertices2, out indices2);
            if (vertices1 != null)
            {
              Boundsi lowerBounds = new Boundsi(pieceBounds.Minimum, new Vec3i(pieceBounds.Maximum.X, pieceBounds.Maximum.Y, center.Z));
              newPieces.Add(new MeshNodeSplitter.Piece(lowerBounds, vertices1, indices1));
            }
            if (vertices2 != null)
            {
              Boundsi upperBounds = new Boundsi(new Vec3i(pieceBounds.Minimum.X, pieceBounds.Minimum.Y, center.Z), pieceBounds.Maximum);
              newPieces.Add(new MeshNodeSplitter.Piece(upperBounds, vertices2, indices2));
            }
          }
          pieces = newPieces;
        }
        // Each piece is expected to map to a distinct child node.
        Trace.Assert(node.ChildNodes.Length >= pieces.Count);
        foreach (MeshNodeSplitter.Piece piece in pieces)
        {
          Boundsi pieceBounds = piece.IndexBounds;
          // A piece one cell wide on every axis gets its cell visited through Map.VisitCells, with
          // a box whose minimum and maximum are both that cell.
          if (pieceBounds.GetSize() == new Vec3i(1, 1, 1))
          {
            Boundsi cell = new Boundsi(pieceBounds.Minimum, pieceBounds.Minimum);
            if (MeshNodeSplitter.nodeCallback == null)
              MeshNodeSplitter.nodeCallback = new Map.VisitCellsCallback(MeshNodeSplitter.OnNode);
            Map.Instance.VisitCells(cell, MeshNodeSplitter.nodeCallback);
          }
          // Children are matched by exact cell-bounds equality; a piece whose bounds match no
          // child is not passed on and produces no batch.
          foreach (Map.OctreeNode childNode in node.ChildNodes)
          {
            if (childNode != null && childNode.CellBounds == piece.IndexBounds)
            {
              MeshNodeSplitter.SplitToNodes(childNode, material, declaration, piece.Vertices, piece.Indices);
              break;
            }
          }
        }
      }
    }

    /// <summary>
    /// Requires VertexStart and IndexStart to be 0. Vertices are copied into single-buffer layout,
    /// transformed, and split; a declaration created here for multi-buffer input is destroyed again
    /// before returning.
    /// </summary>
    public static unsafe void SplitMesh(VertexData vertexData, IndexData indexData, Material material, Vec3 position, Quat rotation, Vec3 scale, List<MeshNodeSplitter.Batch> result)
    {
      MeshNodeSplitter.resultBatches = result;
      bool temporaryDeclaration = false;
      Trace.Assert(vertexData.VertexStart == 0, StringDecoder.DecodeBase64("dgBlAHIAdABlAHgARABhAHQAYQAuAFYAZQByAHQAZQB4AFMAdABhAHIAdAAgAD0APQAgADAA"));
      VertexDeclaration sourceDeclaration = vertexData.VertexDeclaration;
      int vertexCount = vertexData.VertexCount;
      List<byte[]> vertices = new List<byte[]>(vertexCount);
      VertexDeclaration declaration;
      // All elements live in buffer 0, so each vertex is copied as one stride-sized block and the
      // source declaration is reused unchanged.
      if (sourceDeclaration.GetMaxSource() == 0)
      {
        int vertexSize = sourceDeclaration.GetVertexSizeInBytes(0);
        declaration = sourceDeclaration;
        HardwareVertexBuffer buffer = vertexData.VertexBufferBinding.GetBuffer(0);
        buffer.Lock(HardwareBuffer.LockOptions.ReadOnly);
        byte* unmanagedLockPointer = (byte*) buffer.GetUnmanagedLockPointer();
        for (int index = 0; index < vertexCount; ++index)
        {
          byte[] vertex = new byte[vertexSize];
          Marshal.Copy((IntPtr) unmanagedLockPointer, vertex, 0, vertexSize);
          vertices.Add(vertex);
          unmanagedLockPointer += vertexSize;
        }
        buffer.Unlock();
      }
      else
      {
        // Elements are spread over several buffers, so a new declaration packs them all into
        // source 0 back to back, in source element order. Example: Float3 position in buffer 0 and
        // Float3 normal plus Float2 texcoord in buffer 1 give offsets 0, 12 and 24 in a 32-byte
        // vertex.
        int vertexSize = 0;
        for (ushort index = 0; index <= sourceDeclaration.GetMaxSource(); ++index)
          vertexSize += sourceDeclaration.GetVertexSizeInBytes(index);
        temporaryDeclaration = true;
        declaration = HardwareBufferManager.Instance.CreateVertexDeclaration();
        int elementOffset = 0;
        foreach (VertexElement element in sourceDeclaration.Elements)
        {
          declaration.AddElement(0, elementOffset, element.Type, element.Semantic, element.Index);
          elementOffset += element.GetSizeInBytes();
        }
        for (int index = 0; index < vertexCount; ++index)
          vertices.Add(new byte[vertexSize]);
        // Copies one element at a time, stepping through its source buffer by that buffer's stride
        // and writing at the element's packed offset.
        for (int elementIndex = 0; elementIndex < sourceDeclaration.Elements.Length; ++elementIndex)
        {
          VertexElement element = sourceDeclaration.Elements[elementIndex];
          HardwareVertexBuffer buffer = vertexData.VertexBufferBinding.GetBuffer(element.Source);
          buffer.Lock(HardwareBuffer.LockOptions.ReadOnly);
          int vertexSizeInBytes = sourceDeclaration.GetVertexSizeInBytes(element.Source);
          int sizeInBytes = element.GetSizeInBytes();
          // Relies on the new declaration listing elements in the order they were added, so the
          // same index finds the packed copy of this element.
          int offset = declaration.Elements[elementIndex].Offset;
          byte* unmanagedLockPointer = (byte*) buffer.GetUnmanagedLockPointer();
          byte* elementPointer = unmanagedLockPointer + element.Offset;
          for (int vertexIndex = 0; vertexIndex < vertexCount; ++vertexIndex)
          {
            byte[] destination = vertices[vertexIndex];
            Marshal.Copy((IntPtr) elementPointer, destination, offset, sizeInBytes);
            elementPointer += vertexSizeInBytes;
          }
          buffer.Unlock();
        }
      }
      List<int> indices = null;
      // Without an index buffer the list stays null and the geometry goes on as non-indexed.
      if (indexData.IndexBuffer != null)
      {
        HardwareIndexBuffer indexBuffer = indexData.IndexBuffer;
        indexBuffer.Lock(HardwareBuffer.LockOptions.ReadOnly);
        Trace.Assert(indexData.IndexStart == 0, StringDecoder.DecodeBase64("aQBuAGQAZQB4AEQAYQB0AGEALgBJAG4AZABlAHgAUwB0AGEAcgB0ACAAPQA9ACAAMAA="));
        if (indexData.IndexBuffer.Type == HardwareIndexBuffer.IndexType._32Bit)
        {
          int[] destination = new int[indexBuffer.IndexCount];
          Marshal.Copy(indexBuffer.GetUnmanagedLockPointer(), destination, 0, destination.Length);
          indices = new List<int>(destination);
        }
        else
        {
          // 16-bit indices are read as signed shorts, then cast through ushort so values above
          // 32767 stay positive: 0xFFFF becomes 65535, not -1.
          short[] destination = new short[indexBuffer.IndexCount];
          Marshal.Copy(indexBuffer.GetUnmanagedLockPointer(), destination, 0, destination.Length);
          indices = new List<int>(destination.Length);
          for (int index = 0; index < destination.Length; ++index)
            indices.Add((ushort) destination[index]);
        }
        indexBuffer.Unlock();
      }
      // The transform is skipped when position, rotation and scale are all identity.
      if (position != Vec3.Zero || rotation != Quat.Identity || scale != new Vec3(1f, 1f, 1f))
      {
        // Scale is applied first, then rotation, then the translation.
        Mat4 transform = new Mat4(rotation.ToMat3() * Mat3.FromScale(scale), position);
        foreach (byte[] target in vertices)
        {
          foreach (VertexElement element in declaration.Elements)
          {
            // Only Float3 elements are changed. Normals, tangents and binormals are rotated and
            // renormalized but never scaled or translated; positions get the full transform.
            if (element.Semantic == VertexElementSemantic.Position || element.Semantic == VertexElementSemantic.Normal || element.Semantic == VertexElementSemantic.Tangent || element.Semantic == VertexElementSemantic.Binormal)
            {
              if (element.Type == VertexElementType.Float3)
              {
                Vec3 vec = VertexBytes.ReadVec3(target, element.Offset);
                if (element.Semantic == VertexElementSemantic.Normal || element.Semantic == VertexElementSemantic.Tangent || element.Semantic == VertexElementSemantic.Binormal)
                {
                  vec *= rotation;
                  vec.Normalize();
                }
                else
                  vec *= transform;
                VertexBytes.WriteVec3(target, element.Offset, vec);
              }
            }
          }
        }
      }
      // Splitting starts from the root, so the produced batches follow the whole map's octree.
      MeshNodeSplitter.SplitToNodes(Map.Instance.RootNode, material, declaration, vertices, indices);
      if (temporaryDeclaration)
        HardwareBufferManager.Instance.DestroyVertexDeclaration(declaration);
      MeshNodeSplitter.resultBatches = null;
    }

    /// <summary>
    /// Splits caller-supplied lists as they are, with no transform; the declaration must describe a
    /// single-source layout matching the byte arrays, as AddBatch reads positions by offset.
    /// </summary>
    public static void SplitVertices(VertexDeclaration declaration, List<byte[]> vertices, List<int> indices, Material material, List<MeshNodeSplitter.Batch> result)
    {
      MeshNodeSplitter.resultBatches = result;
      MeshNodeSplitter.SplitToNodes(Map.Instance.RootNode, material, declaration, vertices, indices);
      MeshNodeSplitter.resultBatches = null;
    }

    private static void OnNode(Map.OctreeNode node)
    {
    }

    /// <summary>
    /// One leaf's share of the geometry; IndexData is null for non-indexed input, and Bounds covers
    /// the batch's vertex positions.
    /// </summary>
    public class Batch
    {
      public VertexData VertexData;
      public IndexData IndexData;
      public Material Material;
      public Bounds Bounds;
    }

    /// <summary>
    /// Geometry in transit during a split, paired with the octree cell range it belongs to, which
    /// is later compared with child cell bounds.
    /// </summary>
    private class Piece
    {
      public Boundsi IndexBounds;
      public List<byte[]> Vertices;
      public List<int> Indices;

      public Piece(Boundsi indexBounds, List<byte[]> vertices, List<int> indices)
      {
        this.IndexBounds = indexBounds;
        this.Vertices = vertices;
        this.Indices = indices;
      }
    }
  }
}
