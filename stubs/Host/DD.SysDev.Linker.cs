// Stand-in of the host framework: the linker that resolves a full element path.
using ArchitectureLayer.Architecture;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Attributes;

namespace DD.SysDev.Linker
{
    /// <summary>
    /// Resolves the full paths "brickId|MDL#...|...|ATB#..." of the elements.
    /// </summary>
    public static class ElementPath
    {
        #region Methods

        /// <summary>
        /// Gets the attribute named by a full path.
        /// </summary>
        /// <param name="fullPath">The id of a parameters manager brick, '|', then the path inside that brick.</param>
        /// <param name="kernel">The kernel where the brick is registered.</param>
        /// <returns>The attribute, or null when not found.</returns>
        public static IAttribute GetAttribute(string fullPath, IKernel kernel)
        {
            int separator = fullPath == null ? -1 : fullPath.IndexOf('|');
            if (separator < 0 || kernel == null)
            {
                return null;
            }

            ParametersManagerBrick brick = kernel.ElementsProvider.GetElement<ParametersManagerBrick>(fullPath.Substring(0, separator));
            return brick == null ? null : brick.GetAttribute(fullPath.Substring(separator + 1));
        }

        #endregion
    }
}
