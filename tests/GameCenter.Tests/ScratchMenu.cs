using Xunit;
using UnityEngine;
namespace GameCenter.Tests
{
    public class ScratchMenu
    {
        [Fact]
        public void Show()
        {
            Runtime.Start(Host.Scenes.Menu);
            if (GameObject.Find("GameMenu") == null) Host.MenuScene.Build();
            Engine.Run(2f);
            Host.Commands.Run("show");
            Host.Commands.Run("key F1");
            Engine.Run(0.1f);
            Host.Commands.Run("show");
            Host.Commands.Run("click GameMenu/Canvas/MainMenu/GameBtn1");
            Engine.Run(2f);
            Host.Commands.Run("show");
        }
    }
}
