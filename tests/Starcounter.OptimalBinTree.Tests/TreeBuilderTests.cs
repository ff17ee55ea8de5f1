/*
 * Checks the Hu-Tucker and Huffman builders on weighted character alphabets. Hu-Tucker must keep
 * the leaves in input order, Huffman must reach the minimal weighted path length, and both must
 * return null for an empty input. Leaves walks left before right and pairs each leaf with its
 * depth from the root.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Starcounter.OptimalBinTree;
using Xunit;

public class TreeBuilderTests
{
    static IEnumerable<(T Value, int Depth)> Leaves<T>(bintree<T> t, int depth = 0)
    {
        if (t.left == null && t.right == null)
            return new[] { (t.value, depth) };
        return Leaves(t.left, depth + 1).Concat(Leaves(t.right, depth + 1));
    }

    static Tuple<char, double>[] Alphabet(string symbols, params double[] weights) =>
        symbols.Select((c, i) => Tuple.Create(c, weights[i])).ToArray();

    [Fact]
    public void HuTuckerKeepsTheLeavesInInputOrder()
    {
        var tree = HuTuckerTreeBuilder.Build(Alphabet("abcde", 5, 1, 9, 2, 3));
        Assert.Equal("abcde", new string(Leaves(tree).Select(l => l.Value).ToArray()));
    }

    [Fact]
    public void HuffmanGivesTheMinimalWeightedPathLength()
    {
        var weights = new double[] { 5, 9, 12, 13, 16, 45 };
        var tree = HuffmanTreeBuilder.Build(Alphabet("abcdef", weights));
        var leaves = Leaves(tree).ToList();
        Assert.Equal(6, leaves.Count);
        // For the weights 5, 9, 12, 13, 16 and 45, an optimal tree puts f at depth 1, c, d and e
        // at depth 3, and a and b at depth 4. That gives 45 + 3·(12+13+16) + 4·(5+9) = 45 + 123 +
        // 56 = 224.
        Assert.Equal(224, leaves.Sum(l => weights["abcdef".IndexOf(l.Value)] * l.Depth));
    }

    [Fact]
    public void EmptyAndSingleAlphabets()
    {
        Assert.Null(HuffmanTreeBuilder.Build(new Tuple<char, double>[0]));
        Assert.Null(HuTuckerTreeBuilder.Build(new Tuple<char, double>[0]));
        // With one symbol the root is itself the leaf and carries its value.
        Assert.Equal('a', HuTuckerTreeBuilder.Build(Alphabet("a", 1)).value);
    }
}
