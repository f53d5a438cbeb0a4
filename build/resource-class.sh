# Generates the C# Resource class (namespace SytaNia) from Android resources with aapt: resource-class.sh <ResourcesDir> <AndroidManifest.xml> <out.cs>
set -e
res=$1 manifest=$2 out=$3 tmp=$(dirname "$3")/aapt
rm -rf "$tmp" && mkdir -p "$tmp/res" "$tmp/gen"
for f in "$res"/*/*; do
  d=$(basename "$(dirname "$f")") b=$(basename "$f") l=$(basename "$f" | tr A-Z a-z)
  mkdir -p "$tmp/res/$d" && cp "$f" "$tmp/res/$d/$l"
  echo "${d%%-*}:${l%%.*} ${b%%.*}" >> "$tmp/names"
done
aapt package -f -m -M "$manifest" -S "$tmp/res" -I /usr/share/android-framework-res/framework-res.apk -J "$tmp/gen"
awk 'FNR == NR { orig[$1] = $2; next }
  FNR == 1 { print "namespace SytaNia\n{\n  public partial class Resource\n  {" }
  /static final class/ { t = $5; print "    public partial class " (t == "attr" ? "Attribute" : toupper(substr(t, 1, 1)) substr(t, 2)) "\n    {" }
  /static final int / { gsub(/ *= */, "="); split($5, f, "="); k = (t ":" f[1]) in orig ? orig[t ":" f[1]] : f[1]; print "      public const int " k " = " f[2] }
  /^    }/ { print "    }" }
  END { print "  }\n}" }' "$tmp/names" $(find "$tmp/gen" -name R.java) > "$out"
