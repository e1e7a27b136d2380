// The host's part: Android creates the MainLauncher activity and calls OnCreate when the icon is tapped.
new GameDreamFactoryLauncher.Activity1().PerformCreate(null);
