// Stand-in: namespaces that the built files import and that no library here gives.
// Each is declared empty; a namespace only has to exist for its `using` line to compile.

// The Windows Phone plug-ins' Silverlight imports (the `#else` branch of `#if WINDOWS`) and the WP AdMob SDK.
namespace System.Windows { }
namespace System.Windows.Controls { }
namespace System.Windows.Threading { }
namespace System.Windows.Resources { }
namespace System.Windows.Media.Animation { }
namespace Google.AdMob { }

// Outside libraries imported by the game with no type of theirs used: Anti-Cheat Toolkit, JsonFx, BestHTTP's JSON,
// Google2u, the ootii message dispatcher, the old SmartFox client API and the SmartFox 2X parts not called.
namespace CodeStage.AntiCheat.ObscuredTypes { }
namespace JsonFx.Json { }
namespace BestHTTP.JSON { }
namespace Google2u { }
namespace com.ootii.Messages { }
namespace SmartFoxClientAPI.Data { }
namespace SmartFoxClientAPI.Requests { }
namespace Sfs2X.Protocol { }
namespace Sfs2X.Exceptions { }

// Other third-party and tool namespaces imported with nothing of theirs used.
namespace GameUpdateSystem { }
namespace FrbSegmentationLib { }
namespace PlatoonFramework.Analytics { }
namespace Paddings.UI { }
namespace PathFind { }
namespace IB { }
namespace Server { }
namespace xy { }
namespace KeepUpWithTheJonesTypes { }
namespace TroopDonationsCommons { }

// The game's own and its plug-in wrappers' namespaces that are only imported (nothing of theirs is used).
namespace RenrenorInput { }
namespace RenrenorTrigger { }
namespace Solmevio2D { }
namespace SolmevioOffers { }
namespace BridaBex.LitJson { }
namespace BridaBex.Data.Leaderboard { }
namespace BridaBex.Social.Chat.Protocol.Payloads { }
namespace Solmevio.Logs { }
namespace Solmevio.Prng { }
namespace Solmevio.Replays { }
namespace Solmevio.Security { }
namespace Solmevio.Services { }
namespace Solmevio.Trigger { }
namespace Solmevio.Utilities { }
namespace Dorvenex.Events { }
namespace Dorvenex.ServerCommands { }
namespace WebServiceHandling { }
namespace Velsania.Tween { }
