using UnityEngine;

/// <summary>
/// Conversions between the plugin's column-major right-handed matrices and Unity's left-handed
/// transforms.
/// </summary>
public static class MathFunctions
{
    public static Matrix4x4 MatrixFromFloatArray(float[] values)
    {
        Matrix4x4 m = new Matrix4x4();
        for (int i = 0; i < 16; i++)
        {
            m[i % 4, i / 4] = values[i];
        }
        return m;
    }

    /// <summary>
    /// Mirrors the z axis on both sides: the z row and z column change sign, except where they meet.
    /// </summary>
    public static Matrix4x4 LHMatrixFromRHMatrix(Matrix4x4 rhm)
    {
        Matrix4x4 flipZ = Matrix4x4.Scale(new Vector3(1f, 1f, -1f));
        return flipZ * rhm * flipZ;
    }

    public static Vector3 PositionFromMatrix(Matrix4x4 m)
    {
        return new Vector3(m.m03, m.m13, m.m23);
    }

    public static Quaternion QuaternionFromMatrix(Matrix4x4 m)
    {
        return Quaternion.LookRotation(new Vector3(m.m02, m.m12, m.m22), new Vector3(m.m01, m.m11, m.m21));
    }
}
