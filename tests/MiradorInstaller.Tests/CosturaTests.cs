using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using MiradorInstaller.Model;
using Xunit;

namespace MiradorInstaller.Tests
{
    public class CosturaTests
    {
        public CosturaTests()
        {
            // The hook that the program attaches when its module loads.
            RuntimeHelpers.RunModuleConstructor(typeof(InstallationModel).Module.ModuleHandle);
        }

        [Fact]
        public void ReferencedAssemblyLoadsFromEmbeddedResources()
        {
            Assert.False(File.Exists(Path.Combine(AppContext.BaseDirectory, "CommunityToolkit.Mvvm.dll")));

            var assembly = Assembly.Load("CommunityToolkit.Mvvm");

            Assert.Equal("CommunityToolkit.Mvvm", assembly.GetName().Name);
            Assert.Equal(string.Empty, assembly.Location);
        }

        [Fact]
        public void NameOutsideTheTableGivesNothing()
        {
            // The load fails as it does with no loader: the loader gave nothing and did not throw.
            Assert.Throws<FileNotFoundException>(() => Assembly.Load("Not.In.The.Table"));
        }
    }
}
