using System.Collections.Generic;
using Welririx.Core.Business;

namespace Welririx.Core {
  /// <summary>
  /// Tells which records of a side are the same and in what order the side lists them.
  /// </summary>
  public interface ILinkComparer : IEqualityComparer<IComponent>, IComparer<IComponent> {
  }
}
